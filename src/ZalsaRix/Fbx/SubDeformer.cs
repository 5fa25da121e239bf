/*
 * Binds one joint to a set of weighted vertices and computes the joint's animated offset for a
 * vertex. The constructor keeps the raw indexes, weights and matrices captured by REGEX, whose
 * index and weight groups are optional. AssignJoint sets the joint pose from transformLink.
 * UpdateVertexIndexes fills weightByVertexIndex, which GetTransformForVertex and ContainsVertex
 * read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZalsaRix.Fbx {
	public class SubDeformer {

		public JointData joint;
		public Dictionary<int, float> weightByVertexIndex = new Dictionary<int, float>();
		public List<int> indexes = new List<int>();
		public List<float> weights = new List<float>();
		public Deformer parent;
		public int[] oldIndexes;
		public float[] oldWeights;
		public float[] transform;
		public float[] transformLink;
		bool bindsSet;
		Vector3 bindPosition;
		Quaternion bindRotation, inverseBindRotation;

		public const string REGEX = @"\tDeformer: (\d*), \""SubDeformer::[\s\S]*?(?:Indexes:[^{]*{[^a]*a:([^}]*)[\s\S]*?Weights:[^{]*{[^a]*a:([^}]*)[\s\S]*?)?Transform:.*{[^a]*a:([^}]*)[\s\S]*?TransformLink:.*{[^a]*a:([^}]*)";
		public const string SUBDEFORMER_TO_DEFORMER = @";SubDeformer::.*Deformer::.*\n.*C: ""OO"",(\d*),(\d*)";
		
		public SubDeformer(int[] indexes, float[] weights, float[] transform, float[] transformLink) {
			this.oldIndexes = indexes;
			this.oldWeights = weights;
			this.transform = transform;
			this.transformLink = transformLink;
		}

		internal void AssignJoint(JointData jointData, bool flipZ) {
			this.joint = jointData;
			// Elements 12 to 14 of transformLink are taken as the translation and scaled by
			// FBXModel.ScaleFactor; with flipZ, z and the rotation's X and Y Euler angles are
			// negated.
			this.joint.globalPosition = this.joint.localOffset = new Vector3(this.transformLink[12], this.transformLink[13], this.transformLink[14] * (flipZ ? -1 : 1)) * FBXModel.ScaleFactor;
			var rot = Utility.QuaternionFromMatrix(Utility.CreateRotationMatrix(this.transformLink));
			if (flipZ) {
				var euler = rot.eulerAngles;
				euler.x = -euler.x;
				euler.y = -euler.y;
				rot = Quaternion.Euler(euler);
			}
			this.joint.globalRotation = this.joint.localRotation = rot;
		}

		/// <summary>
		/// Each old index fans out to every new index listed for it, with the same weight. Old
		/// index 5 with weight 0.3 and converter entry 5 → [10, 11] gives indexes 10 and 11 weight
		/// 0.3. Indexes absent from the converter are dropped, and null oldIndexes leaves the map
		/// empty.
		/// </summary>
		internal void UpdateVertexIndexes(System.Collections.Generic.Dictionary<int, List<int>> indexConverter) {
			if (this.oldIndexes != null) {
				for (int i = 0; i < this.oldIndexes.Length; ++i) {
					if (indexConverter.ContainsKey(this.oldIndexes[i])) {
						var indexList = indexConverter[this.oldIndexes[i]];
						foreach (var j in indexList) {
							weightByVertexIndex[j] = this.oldWeights[i];
						}
					}
				}
			}
		}

		internal Vector3 GetTransformForVertex(Vector3 v, int vertexIndex, string animationName, int frame) {
			// On the first call the bind pose is read from the joint's "bind" animation at frame
			// 0, then reused on later calls.
			if (!this.bindsSet) {
				this.bindPosition = this.joint.GetPosition("bind", 0);
				this.bindRotation = this.joint.GetRotation("bind", 0);
				this.inverseBindRotation = Quaternion.Inverse(this.bindRotation);
				bindsSet = true;
			}
			Vector3 position = joint.GetPosition(animationName, frame);
			Quaternion rotation = joint.GetRotation(animationName, frame);
			Vector3 T = position - this.bindPosition;
			Quaternion relQ = this.inverseBindRotation * rotation;
			Vector3 vNotAffectedByR = v - this.bindPosition;
			Vector3 vRelativeToBind = this.inverseBindRotation * vNotAffectedByR;
			Vector3 offset = relQ * vRelativeToBind - vRelativeToBind;
			Vector3 vOffset = this.bindRotation * offset;
			// Throws for a vertex this sub-deformer does not weight; ContainsVertex tells whether
			// this lookup will succeed.
			return this.weightByVertexIndex[vertexIndex] * (T + vOffset);
		}

		internal bool ContainsVertex(int vertexIndex) {
			return this.weightByVertexIndex.ContainsKey(vertexIndex);
		}

		internal Vector3[] GetJointPositionForAnimationAndTime(string animationName, int frame) {
			return new Vector3[]{ this.joint.GetPosition(animationName, frame), this.joint.GetRotation(animationName, frame).eulerAngles};
		}

		internal void GetAnimations(Dictionary<string, int> set) {
			this.joint.GetAnimations(set);
		}
	}
}
