/*
 * Declares NodeAttribute as an empty class with no fields or methods.
 */
using UnityEngine;

namespace ZalsaRix.Fbx {
	public class NodeAttribute {

	}
}
