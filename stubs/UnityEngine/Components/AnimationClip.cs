// Stand-in for the Unity engine: AnimationClip (a placeholder clip, one second long).
namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get { return 1f; } }
	}
}
