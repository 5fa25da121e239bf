/*
 * Empty pre-load and post-load hooks, plus two data classes: Test maps string keys to Test2
 * entries holding sourness and tastyness integers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class TestCode
{

  public static void DoTestCodePostLoad()
  {
  }

  public static void DoTestCodePreLoad()
  {
  }
}

public class Test
{

  public Dictionary<string, Test2> fruitNumbers;
  public string name;
  public int expiry;
  public String[] sizes;
}

public class Test2
{
  public int sourness;
  public int tastyness;
}
