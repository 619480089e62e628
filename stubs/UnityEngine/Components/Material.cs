// Stand-in for the Unity engine: Material (named colour properties, main texture and its offset).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		public Texture mainTexture;
		public Vector2 mainTextureOffset;

		private Dictionary<string, Color> colors = new Dictionary<string, Color>();

		internal Material()
		{
			name = "Default-Diffuse";
			colors["_Color"] = Color.white;
		}

		public Material(Material source)
		{
			name = source.name;
			mainTexture = source.mainTexture;
			mainTextureOffset = source.mainTextureOffset;
			colors = new Dictionary<string, Color>(source.colors);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public bool HasProperty(string propertyName)
		{
			// Here only _MainTex and colours already stored count, whereas Unity asks the
			// material's shader.
			return propertyName == "_MainTex" || colors.ContainsKey(propertyName);
		}

		public Color GetColor(string propertyName)
		{
			Color c;
			return colors.TryGetValue(propertyName, out c) ? c : new Color(0f, 0f, 0f, 0f);
		}

		public void SetColor(string propertyName, Color color)
		{
			colors[propertyName] = color;
		}
	}
}
