// Stand-in for the Unity engine: ScriptableObject (plain engine objects made by CreateInstance).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		/// <summary>
		/// This sends no Awake or OnEnable, which Unity does.
		/// </summary>
		public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}
}
