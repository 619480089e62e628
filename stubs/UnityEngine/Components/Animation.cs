// Stand-in for the Unity engine: Animation (an AnimationState per clip name, advanced each frame), WrapMode and PlayMode.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class Animation : Behaviour
	{
		// The default clip, played by Play().
		public AnimationClip clip;

		private List<AnimationState> states = new List<AnimationState>();
		private WrapMode _wrapMode = WrapMode.Default;

		// Setting it sets the wrap mode of every state, as Unity does.
		public WrapMode wrapMode
		{
			get { return _wrapMode; }
			set
			{
				_wrapMode = value;
				foreach (AnimationState s in states) s.wrapMode = value;
			}
		}

		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState s in states) if (s.name == name) return s;
				return null;
			}
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in states) if (s.enabled) return true;
				return false;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState old = this[newName];
			if (old != null) states.Remove(old);
			states.Add(new AnimationState(clip, newName, _wrapMode));
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.enabled;
		}

		public bool Play()
		{
			if (clip == null) return false;
			if (this[clip.name] == null) AddClip(clip, clip.name);
			return Play(clip.name);
		}

		public bool Play(string animation)
		{
			AnimationState s = this[animation];
			if (s == null) return false;
			StopOthers(s, PlayMode.StopSameLayer);
			s.enabled = true;
			s.weight = 1f;
			return true;
		}

		// Weights are not blended: the state plays at once and the others stop.
		public void CrossFade(string animation)
		{
			CrossFade(animation, 0.3f, PlayMode.StopSameLayer);
		}

		public void CrossFade(string animation, float fadeLength)
		{
			CrossFade(animation, fadeLength, PlayMode.StopSameLayer);
		}

		public void CrossFade(string animation, float fadeLength, PlayMode mode)
		{
			AnimationState s = this[animation];
			if (s == null) return;
			StopOthers(s, mode);
			s.enabled = true;
			s.weight = 1f;
		}

		public void Blend(string animation, float targetWeight)
		{
			AnimationState s = this[animation];
			if (s == null) return;
			s.enabled = true;
			// The weight is set at once here, whereas Unity fades it towards targetWeight over 0.3
			// seconds by default.
			s.weight = targetWeight;
		}

		public void Stop()
		{
			foreach (AnimationState s in states) s.Stop();
		}

		public void Stop(string name)
		{
			AnimationState s = this[name];
			if (s != null) s.Stop();
		}

		public void Rewind()
		{
			foreach (AnimationState s in states) s.time = 0f;
		}

		// Layers play unsynchronised here.
		public void SyncLayer(int layer)
		{
		}

		private void StopOthers(AnimationState playing, PlayMode mode)
		{
			foreach (AnimationState s in states)
				if (s != playing && (mode == PlayMode.StopAll || s.layer == playing.layer)) s.Stop();
		}

		internal override void EngineFrame(float deltaTime)
		{
			if (!enabled) return;
			foreach (AnimationState s in states)
			{
				if (!s.enabled) continue;
				s.time += deltaTime * s.speed;
				WrapMode mode = s.wrapMode == WrapMode.Default ? _wrapMode : s.wrapMode;
				if ((mode == WrapMode.Default || mode == WrapMode.Once) && (s.time >= s.length || s.time < 0f)) s.Stop();
			}
		}

		// A clone gets its own states, fresh from the clips.
		internal override void EngineCloned(Component original)
		{
			states = new List<AnimationState>();
			foreach (AnimationState s in ((Animation)original).states)
				states.Add(new AnimationState(s.clip, s.name, _wrapMode));
		}
	}
}
