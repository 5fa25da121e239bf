/*
 * For a tank, shows one text row per spec among the animals and aquascaping hosted on it, sorted
 * by descending chance. Rows come from a static pool shared by all instances, and unused rows are
 * parented under a shared spacer on the UI canvas. SetTankObject rebuilds the rows on the render
 * thread, and only when the ordered data differs from the previous call's.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;

public class PrestigeChanceList : Layout
{
    /// <summary>
    /// The pool and its parent are static, so every list shares them. SetupGlobalPoolIfNeeded
    /// creates them lazily.
    /// </summary>
    private static ObjectPool<PrestigeChanceRow> objectPool;
    private static Spacer poolParent;
    private List<Data> lastOrderedData;

    private static void SetupGlobalPoolIfNeeded()
    {
        if (objectPool == null)
        {
            objectPool = new ObjectPool<PrestigeChanceRow>(CreateObject);
        }
        if (poolParent == null)
        {
            UIKit.uiCanvas.Add<Spacer>(out poolParent).Finish();
        }
    }

    private static PrestigeChanceRow CreateObject()
    {
        // Window styles are opened around creation so pooled rows are styled like window content,
        // and they are closed in reverse order.
        UIKit.OpenStyle(StyleSheet.GameUI);
        UIKit.OpenStyle(StyleSheet.Window);

        PrestigeChanceRow output;
        poolParent.Add(out output).Finish();

        UIKit.CloseStyle();
        UIKit.CloseStyle();
        return output;
    }

    public static void ReturnToPool(PrestigeChanceRow row)
    {
        objectPool.ReturnToPool(row);
        // Reparenting moves the returned row out of the list's layout and under the shared pool
        // parent.
        row.transform.SetParent(poolParent.rectTransform);
    }

    public override void CreateUI()    
    {
        base.CreateUI();

        SetupGlobalPoolIfNeeded();

        Vertical().DisableChildForceExpandHeight().
            Padding(0, 0, 5, 15);
    }

    public void SetTankObject(ObjectData cachedObject)
    {
        var dict = new AutoDictionary<ObjectSpec, Data>();
        var animals = cachedObject.hosting.GetObjectsHostedOnMe();
        foreach(var animal in animals)
        {
            // Only objects with an animal or aquascaping part count, and each is added to the Data
            // for its spec, so objects of the same spec share one row.
            if(animal.animal != null || animal.aquascaping != null)
            {
                var spec = animal.GetSpec();
                dict[spec].Add(animal);
            }
        }

        // Negating chance sorts the highest chance first. For example, chances 0.2 and 0.5 come
        // out ordered 0.5, 0.2.
        var orderedData = dict.Values.OrderBy(d => -d.chance).ToList();
        if (lastOrderedData == null || !orderedData.SequenceEqual(lastOrderedData))
        {
            lastOrderedData = orderedData;

            RenderThread.Do(() =>
            {
                ReturnAllToPool();
                rows.Clear();
                // An empty tank gets a single message row instead of data rows.
                if(orderedData.Count > 0)
                    foreach (var d in orderedData)
                    {
                        var row = objectPool.GetInstance();
                        row.SetData(d);
                        
                        row.rectTransform.SetParent(this.rectTransform);
                        rows.Add(row);
                    }
                else 
                {
                    var row = objectPool.GetInstance();
                    row.Text(SS.Get("thereIsNothingInThisTankYet"));
                    row.rectTransform.SetParent(this.rectTransform);
                    rows.Add(row);   
                }
            });
        }
    }

    void ReturnAllToPool()
    {
        foreach(var row in rows)
        {
            ReturnToPool(row);
        }
    }

    List<PrestigeChanceRow> rows = new List<PrestigeChanceRow>();
}
