// Stand-in for the Unity engine: AudioSource (plays nothing; Play sets isPlaying until a non-looping clip's end).
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public int priority = 128;
		public float time;

		private bool playing;

		public bool isPlaying { get { return playing; } }

		public void Play()
		{
			if (clip != null && enabled) playing = true;
		}

		public void Stop()
		{
			playing = false;
			time = 0f;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
		}

		internal override void EngineFrame(float deltaTime)
		{
			if (!playing) return;
			if (clip == null)
			{
				Stop();
				return;
			}
			time += deltaTime;
			if (time < clip.length) return;
			if (loop) time %= clip.length;
			else Stop();
		}
	}
}
