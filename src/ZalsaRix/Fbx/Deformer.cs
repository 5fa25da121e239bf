/*
 * Groups the sub-deformers that weight vertices to joints and applies their joint motion to a
 * vertex array. UpdateVertexIndexes remaps each sub-deformer's vertex indexes.
 * CacheBindPositionAndRotations asks each joint to cache its bind pose, which
 * TransformVerticesBasedOnAnimation reads through bindPosition and bindRotation. Animation names
 * and per-frame joint poses are gathered from all sub-deformers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

namespace ZalsaRix.Fbx {
   	public class Deformer {

		public HashSet<SubDeformer> subDeformers = new HashSet<SubDeformer>();
		public const string REGEX = @"Deformer: (\d*), ""Deformer::[\s\S]*?}";
		public const string DEFORMER_TO_GEOMETRY = @";Deformer::.*Geometry::.*\n.*C: ""OO"",(\d*),(\d*)";

		/// <summary>
		/// Also sets the sub-deformer's back reference to this deformer; the set ignores a
		/// sub-deformer that was already added.
		/// </summary>
		internal void AddSubDeformer(SubDeformer subDeformer) {
			this.subDeformers.Add(subDeformer);
			subDeformer.parent = this;
		}

		internal void UpdateVertexIndexes(System.Collections.Generic.Dictionary<int, List<int>> indexConverter) {
			foreach (var subDeformer in this.subDeformers) {
				subDeformer.UpdateVertexIndexes(indexConverter);
			}
		}

		internal void Scale (float scaleFactor)
		{
		}

        /// <summary>
        /// Moves the vertices to global space and sums each sub-deformer's weighted joint offset.
        /// It then removes translateToGlobal and maps the result back with rotToLocal. Vertices
        /// that no sub-deformer weights get a zero offset.
        /// </summary>
        internal Vector3[] TransformVerticesBasedOnAnimation(Vector3[] localVertices, string animation, int frame, Quaternion rotToGlobal, Quaternion rotToLocal, Vector3 translateToGlobal)
        {
            Vector3[] globalVertices = new Vector3[localVertices.Length];
            for (int i = 0; i < localVertices.Length; ++i)
                globalVertices[i] = rotToGlobal * localVertices[i] + translateToGlobal;
            Vector3[] offsets = new Vector3[localVertices.Length];
            foreach (SubDeformer subDeformer in this.subDeformers)
            {
                Vector3 bindPosition = subDeformer.joint.bindPosition;
                Quaternion bindRotation = subDeformer.joint.bindRotation;
                Quaternion inverseBindRotation = Quaternion.Inverse(bindRotation);
                Vector3 position = subDeformer.joint.GetPosition(animation, frame);
                Quaternion rotation = subDeformer.joint.GetRotation(animation, frame);
                foreach (int vertexIndex in subDeformer.weightByVertexIndex.Keys)
                {
                    // Each offset is the joint's translation from bind plus the vertex's
                    // displacement from rotating about the bind position by the rotation relative
                    // to bind. With weight 0.5, a joint moved by (2,0,0) and an unchanged
                    // rotation, relQ is identity, the rotation term is zero and the vertex gains
                    // (1,0,0).
                    Vector3 T = position - bindPosition;
                    Quaternion relQ = inverseBindRotation * rotation;
                    Vector3 vNotAffectedByR = globalVertices[vertexIndex] - bindPosition;
                    Vector3 vRelativeToBind = inverseBindRotation * vNotAffectedByR;
                    Vector3 offset = relQ * vRelativeToBind - vRelativeToBind;
                    Vector3 vOffset = bindRotation * offset;
                    offsets[vertexIndex] += subDeformer.weightByVertexIndex[vertexIndex] * (T + vOffset);
                }
            }
            Vector3[] transformedVertices = new Vector3[localVertices.Length];
            for (int i = 0; i < localVertices.Length; ++i)
                transformedVertices[i] = rotToLocal * (globalVertices[i] + offsets[i] - translateToGlobal);
            return transformedVertices;
        }

        internal Dictionary<string, int> GetAnimations() {
			Dictionary<string, int> set = new Dictionary<string, int>();
			foreach (var subDeformer in this.subDeformers) {
				subDeformer.GetAnimations(set);
			}
			return set;
		}

		internal void CacheBindPositionAndRotations() {
			foreach (var subDeformer in this.subDeformers) {
				subDeformer.joint.CacheBindPositionAndRotation();
			}
		}

		internal IEnumerable<Vector3[]> GetJointPositionsForAnimationAndTime(string animationName, int frame) {
			// Arrays compare by reference, so each sub-deformer adds its own [position, Euler
			// rotation] pair.
			HashSet<Vector3[]> set = new HashSet<Vector3[]>();
			foreach (var subDeformer in this.subDeformers) {
				set.Add(subDeformer.GetJointPositionForAnimationAndTime(animationName, frame));
			}
			return set;
		}
	}
}
