// Stand-in for the Unity engine: LayerMask and the project's layer names.
namespace UnityEngine
{
	public struct LayerMask
	{
		int m_Mask;

		// Unity's built-in layers and the user layers the game's scripts name.
		static readonly string[] layerNames = {
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "",
			"Player", "Player Only", "", "", "Enemy", "Player Projectile", "Enemy Projectile", "",
			"", "", "", "", "", "", "", "", "", "", "", "", "", "", "", ""
		};

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask mask; mask.m_Mask = intVal; return mask; }

		public static string LayerToName(int layer) { return layer >= 0 && layer < layerNames.Length ? layerNames[layer] : ""; }

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			return System.Array.IndexOf(layerNames, layerName);
		}
	}
}
