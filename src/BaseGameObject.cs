/*
 * Exposes the Backbone held by SingletonPrefab as a static property for subclasses.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseGameObject : MonoBehaviour
{
	static public Backbone backbone{get{return SingletonPrefab<Backbone>.instance;}private set{}}

}
