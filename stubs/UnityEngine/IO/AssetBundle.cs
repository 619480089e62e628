// Stand-in for the Unity engine: AssetBundle, which holds nothing here (no real bundle files are read).
using System;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		internal AssetBundle() { }

		public Object mainAsset { get { return null; } }
		public bool Contains(string name) { return false; }
		public Object Load(string name, Type type) { return null; }
		public Object[] LoadAll() { return new Object[0]; }
		public Object[] LoadAll(Type type) { return new Object[0]; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}
}
