/*
 * Represents one skeleton node from an FBX file and computes its world-space position and rotation
 * for the bind pose and for each animation frame. AssignJoint links a child and derives its local
 * offset and rotation from both joints' global pose. CacheBindPositionAndRotation and
 * GetPosition/GetRotation then compose those locals from the root down by recursing through
 * parent. Animated values come from curve nodes stored per animation name and are memoised per
 * name and frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZalsaRix.Fbx
{
    public class JointData
    {
        /// <summary>
        /// The groups capture the node id, its name, and optionally the value text after Lcl
        /// Translation and Lcl Rotation; absent properties leave the last two groups empty.
        /// </summary>
        public const string REGEX = "[^g]Model: (\\d*), \"Model::(.*)\", \"(?:LimbNode|Null)\"(?:[^}]*?\"Lcl Translation\", \"Lcl Translation\", \"\", \"A\\+?\",(.*))?(?:[^}]*\"Lcl Rotation\", \"Lcl Rotation\", \"\", \"A\\+?\",(.*))?";
        public const string JOINT_TO_SUBDEFORMER = ";Model::.*SubDeformer::.*\\n.*C: \"OO\",(\\d*),(\\d*)";
        public const string JOINT_TO_JOINT = ";Model::.*Model::.*\\n.*C: \"OO\",(\\d*),(\\d*)";

        //A joint is considered to be the parent of another joint if it is a later element in the array when the array is in order it was defined in the hierarchy. Hope that makes sense.
        public JointData parent;

        /// <summary>
        /// localRotation and localOffset are relative to the parent and are set by the parent's
        /// AssignJoint.
        /// </summary>
        public Quaternion localRotation = Quaternion.Euler(0, 0, 0);
        public string name;
        public Vector3 localOffset;

        internal Vector3 globalPosition;
        internal Quaternion globalRotation = Quaternion.Euler(0, 0, 0);
        internal Vector3 bindPosition;
        internal Quaternion bindRotation = Quaternion.Euler(0, 0, 0);
        internal bool bindSet;

        /// <summary>
        /// Memo tables keyed by animation name, then frame; nothing clears them, so a value
        /// computed once is returned from then on.
        /// </summary>
        private AutoDictionary<string, Dictionary<int, Vector3>> positionCache = new AutoDictionary<string, Dictionary<int, Vector3>>();
        private AutoDictionary<string, Dictionary<int, Quaternion>> rotationCache = new AutoDictionary<string, Dictionary<int, Quaternion>>();

        public AutoDictionary<string, Dictionary<AnimationCurveNode.Type, AnimationCurveNode>> animationCurveNodeByNameThenType = new AutoDictionary<string, Dictionary<AnimationCurveNode.Type, AnimationCurveNode>>();

        public JointData(string name, Vector3 translation, Vector3 rotation)
        {
            this.name = name;
        }

        /// <summary>
        /// Keeps one node per animation name and type, so a later node with the same pair replaces
        /// the earlier one; the node is mirrored for flipZ after it is stored.
        /// </summary>
        internal void AddAnimationCurveNode(AnimationCurveNode animationCurveNode, AnimationCurveNode.Type type, bool flipZ)
        {
            animationCurveNodeByNameThenType[animationCurveNode.GetAnimationName()][type] = animationCurveNode;
            animationCurveNode.FlipForMirroredZ(type, flipZ);
        }

        /// <summary>
        /// Resolves the parent first when its bind pose is not cached, so one call fills the whole
        /// ancestor chain. Example: a parent at (0, 1, 0) turned 90° about y, with offset (1, 0,
        /// 0), gives (0, 1, -1).
        /// </summary>
        public void CacheBindPositionAndRotation()
        {
            if (parent != null)
            {
                if (!parent.bindSet)
                {
                    parent.CacheBindPositionAndRotation();
                }
                this.bindPosition = parent.bindPosition + parent.bindRotation * localOffset;
                this.bindRotation = parent.bindRotation * localRotation;
            }
            else
            {
                this.bindPosition = localOffset;
                this.bindRotation = localRotation;
            }
            bindSet = true;
        }

        /// <summary>
        /// Unknown or null names give 0.
        /// </summary>
        public int GetAnimationLengthInFrames(string animationName)
        {
            int length = 0;
            if (animationName != null && animationCurveNodeByNameThenType.ContainsKey(animationName))
            {
                // The longer of the translation and rotation curve lengths is used.
                if (animationCurveNodeByNameThenType[animationName].ContainsKey(AnimationCurveNode.Type.LocalTranslation))
                {
                    length = Mathf.Max(length, animationCurveNodeByNameThenType[animationName][AnimationCurveNode.Type.LocalTranslation].GetMaximumLengthInFrames());
                }
                if (animationCurveNodeByNameThenType[animationName].ContainsKey(AnimationCurveNode.Type.LocalRotation))
                {
                    length = Mathf.Max(length, animationCurveNodeByNameThenType[animationName][AnimationCurveNode.Type.LocalRotation].GetMaximumLengthInFrames());
                }
            }
            return length;
        }

        /// <summary>
        /// lengthByAnimation is shared across joints, so each name ends up with the longest length
        /// any joint reports for it.
        /// </summary>
        internal void GetAnimations(Dictionary<string, int> lengthByAnimation)
        {
            foreach (string animationName in animationCurveNodeByNameThenType.Keys)
            {
                int previousValue = 0;
                if (!lengthByAnimation.TryGetValue(animationName, out previousValue))
                {
                    lengthByAnimation[animationName] = GetAnimationLengthInFrames(animationName);
                }
                else
                {
                    lengthByAnimation[animationName] = Mathf.Max(previousValue, GetAnimationLengthInFrames(animationName));
                }
            }
        }

        /// <summary>
        /// The name "bind" skips the curves and uses localOffset, and curve translations are scaled
        /// by FBXModel.ScaleFactor like the mesh. The result is the parent's world position plus
        /// the parent's world rotation applied to the offset, recursing to the root.
        /// </summary>
        internal Vector3 GetPosition(string animationName, int frame)
        {
            Vector3 position;
            if (positionCache[animationName].TryGetValue(frame, out position))
            {
                return position;
            }

            Vector3 offset;
            if (animationName != "bind" && animationCurveNodeByNameThenType.ContainsKey(animationName) && animationCurveNodeByNameThenType[animationName].ContainsKey(AnimationCurveNode.Type.LocalTranslation))
            {
                offset = animationCurveNodeByNameThenType[animationName][AnimationCurveNode.Type.LocalTranslation].GetTransformation(frame) * FBXModel.ScaleFactor;
            }
            else
            {
                offset = localOffset;
            }

            if (parent != null)
            {
                position = parent.GetPosition(animationName, frame);
                position += parent.GetRotation(animationName, frame) * offset;
            }
            else
            {
                position = offset;
            }

            positionCache[animationName][frame] = position;
            return position;
        }

        internal Quaternion GetRotation(string animationName, int frame)
        {
            Quaternion rotation;
            if (rotationCache[animationName].TryGetValue(frame, out rotation))
            {
                return rotation;
            }

            if (animationName != "bind" && animationCurveNodeByNameThenType.ContainsKey(animationName) && animationCurveNodeByNameThenType[animationName].ContainsKey(AnimationCurveNode.Type.LocalRotation))
            {
                // Curve values are Euler angles turned into a quaternion with the zyx sequence,
                // then prefixed by the parent's world rotation.
                rotation = Utility.QuaternionAnyOrder(animationCurveNodeByNameThenType[animationName][AnimationCurveNode.Type.LocalRotation].GetTransformation(frame), Utility.RotSeq.zyx);
            }
            else
            {
                rotation = localRotation;
            }

            if (parent != null)
            {
                rotation = parent.GetRotation(animationName, frame) * rotation;
            }

            rotationCache[animationName][frame] = rotation;
            return rotation;
        }

        /// <summary>
        /// Needs globalPosition and globalRotation on both joints. It expresses the child's pose in
        /// this joint's frame, so composing this joint's pose with the child's locals reproduces
        /// the child's globals.
        /// </summary>
        internal void AssignJoint(JointData child)
        {
            child.parent = this;
            child.localRotation = Quaternion.Inverse(this.globalRotation) * child.globalRotation;
            child.localOffset = Quaternion.Inverse(this.globalRotation) * (child.globalPosition - this.globalPosition);
        }
    }
}
