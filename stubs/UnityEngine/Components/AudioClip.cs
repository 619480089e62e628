// Stand-in for the Unity engine: AudioClip (a placeholder clip, one second long).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get { return 1f; } }
	}
}
