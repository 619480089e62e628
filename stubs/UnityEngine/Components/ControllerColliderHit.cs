// Stand-in for the Unity engine: ControllerColliderHit (what the host reports to OnControllerColliderHit).
namespace UnityEngine
{
	public class ControllerColliderHit
	{
		public Vector3 normal { get; set; }
		public Vector3 moveDirection { get; set; }
	}
}
