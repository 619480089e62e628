// Stand-in for the Unity engine: TextMesh (text, font and character size; draws nothing).
namespace UnityEngine
{
	public class TextMesh : Component
	{
		public string text = "";
		public Font font;
		public float characterSize = 1f;
	}
}
