/*
 * Groups up to one curve per X, Y and Z axis for a single node and samples them together as a
 * vector per frame. Curves are attached by axis through AddAnimationCurve. The owning layer is
 * attached through AssignAnimationLayer, which must run before GetAnimationName. The regex
 * constants capture the ids that link curve nodes to joints and to animation layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZalsaRix.Fbx {
	public class AnimationCurveNode {

		public enum Axis {
			X,
			Y,
			Z
		}

		public enum Type {
			Ignore,
			LocalRotation,
			LocalTranslation
		}

		public const string REGEX = @"AnimationCurveNode: (\d*)[\s\S]*?}";
		/// <summary>
		/// Maps property names to kinds, with scaling mapped to Ignore; ConvertToType throws for
		/// any name not listed here.
		/// </summary>
		static Dictionary<string, Type> typeById = new Dictionary<string, Type> { { "Lcl Rotation", Type.LocalRotation }, { "Lcl Translation", Type.LocalTranslation }, { "Lcl Scaling", Type.Ignore } };
		public const string ANIM_CURVE_NODE_TO_JOINT = @";AnimCurveNode::.*\n.*C: ""OP"",(\d*),(\d*), ""(.*)""";
		public const string ANIM_CURVE_NODE_TO_ANIM_LAYER = @";AnimCurveNode::.*AnimLayer::.*\n.*C: ""OO"",(\d*),(\d*)";

		Dictionary<Axis, AnimationCurve> animationCurveByType = new Dictionary<Axis, AnimationCurve>();
		AnimationLayer animationLayer;

		internal void AddAnimationCurve(AnimationCurve animationCurve, Axis axis) {
			this.animationCurveByType[axis] = animationCurve;
		}

		/// <summary>
		/// Takes the text after the first '|' as an axis name, so "d|X" parses to Axis.X; input
		/// without a '|' throws on the index.
		/// </summary>
		internal static Axis ConvertToAxis(string value) {
			var parts = value.Split('|');
			return (Axis)Enum.Parse(typeof(Axis), parts[1]);
		}

		internal string GetAnimationName() {
			return animationLayer.animationStack.name;
		}

		internal static Type ConvertToType(string value) {
			return typeById[value];
		}

		/// <summary>
		/// Axes with no curve stay 0, and each present axis is read through AnimationCurve.GetValue
		/// at the same frame.
		/// </summary>
		internal Vector3 GetTransformation(int frame)
		{
			Vector3 vector3 = new Vector3();
			if (this.animationCurveByType.ContainsKey(AnimationCurveNode.Axis.X))
				vector3.x = this.animationCurveByType[AnimationCurveNode.Axis.X].GetValue(frame);
			if (this.animationCurveByType.ContainsKey(AnimationCurveNode.Axis.Y))
				vector3.y = this.animationCurveByType[AnimationCurveNode.Axis.Y].GetValue(frame);
			if (this.animationCurveByType.ContainsKey(AnimationCurveNode.Axis.Z))
				vector3.z = this.animationCurveByType[AnimationCurveNode.Axis.Z].GetValue(frame);
			return vector3;
		}

		/// <summary>
		/// Returns 0 when no curves are attached.
		/// </summary>
		public int GetMaximumLengthInFrames()
		{
			int length = 0;
			if (this.animationCurveByType.ContainsKey(AnimationCurveNode.Axis.X))
				length = Mathf.Max(length, this.animationCurveByType[AnimationCurveNode.Axis.X].GetLengthInFrames());
			if (this.animationCurveByType.ContainsKey(AnimationCurveNode.Axis.Y))
				length = Mathf.Max(length, this.animationCurveByType[AnimationCurveNode.Axis.Y].GetLengthInFrames());
			if (this.animationCurveByType.ContainsKey(AnimationCurveNode.Axis.Z))
				length = Mathf.Max(length, this.animationCurveByType[AnimationCurveNode.Axis.Z].GetLengthInFrames());
			return length;
		}

		public void AssignAnimationLayer(AnimationLayer animationLayer) {
			this.animationLayer = animationLayer;
		}

		/// <summary>
		/// Negates, in place, the translation Z curve and the rotation X and Y curves, the same
		/// components that SubDeformer.AssignJoint mirrors for flipZ.
		/// </summary>
		internal void FlipForMirroredZ(Type type, bool flipZ) {
			if (!flipZ)
				return;
			foreach (Axis axis in this.animationCurveByType.Keys)
			{
				if (type == AnimationCurveNode.Type.LocalTranslation && axis == AnimationCurveNode.Axis.Z || type == AnimationCurveNode.Type.LocalRotation && (axis == AnimationCurveNode.Axis.X || axis == AnimationCurveNode.Axis.Y))
					this.animationCurveByType[axis].Flip();
			}
		}
	}
}
