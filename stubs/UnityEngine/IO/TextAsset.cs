// Stand-in for the Unity engine: TextAsset, a named text (the host builds them from files).
namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset(string name, string text)
		{
			this.name = name;
			this.text = text;
		}

		public string text { get; private set; }
	}
}
