// Stand-in for the Unity engine: Object, the base of every engine object (names, fake null, Instantiate, Destroy, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string m_name = "";
		internal bool m_destroyed;

		public virtual string name { get { return m_name; } set { m_name = value; } }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && m_destroyed); }
		public override int GetHashCode() { return base.GetHashCode(); }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static Object Instantiate(Object original) { return Clone(original, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, true, position, rotation); }

		// Destroy waits for the end of the frame (or the delay in game seconds); DestroyImmediate acts at once.
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (obj) EngineHost.pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}
		public static void DestroyImmediate(Object obj) { if (obj) obj.EngineDestroy(true); }

		// Marks the object destroyed; GameObject and Component also detach and send OnDestroy.
		internal virtual void EngineDestroy(bool sendMessages) { m_destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (go != null) go.m_keepOnLoad = true;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.all)
			{
				if (!go.active) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
			}
			Array typed = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) typed.SetValue(found[i], i);
			return (Object[])typed;
		}
		public static Object[] FindSceneObjectsOfType(Type type) { return FindObjectsOfType(type); }
		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		// Instantiate: a deep copy of the hierarchy; fields copied by reflection with references inside the copy remapped.
		static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			if (!original) throw new ArgumentException("The thing you want to instantiate is null.");
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject source = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (source == null)
			{
				Object copy = (Object)CloneMembers(original, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			List<Component> sources = new List<Component>();
			GameObject root = CloneObject(source, null, map, sources);
			root.name = source.name + "(Clone)";
			root.transform.localPosition = placed ? position : source.transform.position;
			root.transform.localRotation = placed ? rotation : source.transform.rotation;
			foreach (Component c in sources)
			{
				Component copy = (Component)map[c];
				CopyFields(c, copy, map);
				if (c is Behaviour) ((Behaviour)copy).m_enabled = ((Behaviour)c).m_enabled;
			}
			foreach (Component c in sources) ((Component)map[c]).EngineCloned(c);
			root.AwakeHierarchy();
			return (Object)map[original];
		}

		static GameObject CloneObject(GameObject source, Transform parent, Dictionary<object, object> map, List<Component> sources)
		{
			GameObject go = new GameObject(source.name);
			go.tag = source.tag;
			go.layer = source.layer;
			go.m_active = source.m_active;
			map[source] = go;
			map[source.transform] = go.transform;
			Transform t = go.transform, st = source.transform;
			if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
			t.m_localPosition = st.m_localPosition;
			t.m_localRotation = st.m_localRotation;
			t.m_localScale = st.m_localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_gameObject = go;
				go.components.Add(copy);
				map[c] = copy;
				sources.Add(c);
			}
			foreach (Transform child in st.m_children) CloneObject(child.gameObject, t, map, sources);
			return go;
		}

		static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		static object CloneMembers(object source, Dictionary<object, object> map)
		{
			object copy = memberwiseClone.Invoke(source, null);
			map[source] = copy;
			CopyFields(source, copy, map);
			return copy;
		}

		/// <summary>
		/// Every instance field is copied here, private and [NonSerialized] ones included, unlike
		/// Unity's Instantiate, which copies only serialized fields and leaves the others at the
		/// values the new object's own initializers give it.
		/// </summary>
		static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
				&& t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(target, Remap(f.GetValue(source), map));
		}

		static object Remap(object value, Dictionary<object, object> map)
		{
			if (value == null) return null;
			object mapped;
			if (map.TryGetValue(value, out mapped)) return mapped;
			if (value is Object) return value;
			Type type = value.GetType();
			if (value is Array)
			{
				Array source = (Array)value, copy = (Array)source.Clone();
				if (source.Rank == 1 && !type.GetElementType().IsPrimitive)
					for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(source.GetValue(i), map), i);
				return copy;
			}
			// Only List<T> gets a fresh copy; other collections such as Dictionary fall through to
			// the end and are shared by reference between original and clone, unlike Unity, which
			// does not serialize them and so gives the clone its own freshly initialized one.
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) copy.Add(Remap(item, map));
				return copy;
			}
			// [Serializable] classes of the game are copied like Unity's serializer does
			if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(type))
				return CloneMembers(value, map);
			return value;
		}
	}
}
