// Stand-in for the Unity engine: RenderTexture (size and format; nothing renders into it) and RenderTextureFormat.
namespace UnityEngine
{
	public enum RenderTextureFormat { Default = 7 }

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}

		public RenderTextureFormat format { get; set; }

		public void DiscardContents() { }
	}
}
