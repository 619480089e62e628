// Stand-in for the Unity engine: SkinnedMeshRenderer (its shared mesh).
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
	}
}
