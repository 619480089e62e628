// Stand-in for the Unity engine: RenderTexture (size, depth and format; nothing renders into it) and RenderTextureFormat.
namespace UnityEngine
{
	public enum RenderTextureFormat { Default = 7 }

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
		}

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }

		public void DiscardContents() { }
	}
}
