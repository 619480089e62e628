// Stand-in for the Unity engine: AnimationState (one clip's playback state: time, speed, wrap mode, layer).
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

		// No bones are animated: mixing transforms change nothing.
		public void AddMixingTransform(Transform mix) { }

		public void RemoveMixingTransform(Transform mix) { }

		internal void Stop()
		{
			enabled = false;
			time = 0f;
			weight = 0f;
		}
	}
}
