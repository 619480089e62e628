// Stand-in for the Unity engine: MeshCollider.
namespace UnityEngine
{
	public class MeshCollider : Collider
	{
	}
}
