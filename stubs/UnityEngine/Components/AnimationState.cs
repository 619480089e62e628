// Stand-in for the Unity engine: AnimationState (one clip's playback state: time, speed, wrap mode, layer).
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public bool enabled;
		public float time;
		public float speed = 1f;
		public float weight;
		public int layer;
		public WrapMode wrapMode;

		private List<Transform> mixingTransforms = new List<Transform>();

		internal AnimationState(AnimationClip clip, string name, WrapMode wrapMode)
		{
			this.clip = clip;
			this.name = name;
			this.wrapMode = wrapMode;
		}

		public float length { get { return clip != null ? clip.length : 1f; } }

		public float normalizedTime
		{
			get { return time / length; }
			set { time = value * length; }
		}

		public float normalizedSpeed
		{
			get { return speed / length; }
			set { speed = value * length; }
		}

		public void AddMixingTransform(Transform mix)
		{
			mixingTransforms.Add(mix);
		}

		public void RemoveMixingTransform(Transform mix)
		{
			mixingTransforms.Remove(mix);
		}

		internal void Stop()
		{
			enabled = false;
			time = 0f;
			weight = 0f;
		}
	}
}
