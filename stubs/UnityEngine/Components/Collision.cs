// Stand-in for the Unity engine: Collision (what the host reports to OnCollisionEnter).
namespace UnityEngine
{
	public class Collision
	{
		public GameObject gameObject { get; set; }
	}
}
