// Stand-in for the Unity engine: Light (enabled flag and intensity; lights nothing).
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public float intensity = 1f;
	}
}
