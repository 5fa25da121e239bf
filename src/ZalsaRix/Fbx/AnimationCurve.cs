/*
 * Holds one parsed animation curve as parallel key-time and float-value arrays, with a frame
 * lookup that indexes the values directly.
 */
using UnityEngine;

namespace ZalsaRix.Fbx {
	public class AnimationCurve {

		public const string REGEX = "\tAnimationCurve: (\\d*), \"[^\"]*\", \"\" {\n[\\s\\S]*?KeyTime:[^{]*{[^a]*a:([^}]*)[\\s\\S]*?KeyValueFloat:[^{]*{[^a]*a:([^}]*)";
		public long[] keyTime;
		public float[] keyValueFloat;
		public const string ANIM_CURVE_TO_ANIM_CURVE_NODE = ";AnimCurve::.*\n.*C: \"OP\",(\\d*),(\\d*), \"(.*)\"";

		public AnimationCurve(long[] keyTime, float[] keyValueFloat) {
			this.keyTime = keyTime;
			this.keyValueFloat = keyValueFloat;
		}

        /// <summary>
        /// Treats the frame as an index into the value array and wraps with modulo, so frame 5 on
        /// three keys reads index 2.
        /// </summary>
        internal float GetValue(int frame)
        {
            return this.keyValueFloat[frame % this.keyValueFloat.Length];
        }

        public void Flip() {
			for (int i = 0; i < this.keyValueFloat.Length; ++i)
				this.keyValueFloat[i] = -this.keyValueFloat[i];
		}

		public int GetLengthInFrames() {
			return this.keyValueFloat.Length;
		}
	}
}
