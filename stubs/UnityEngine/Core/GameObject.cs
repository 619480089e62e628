// Stand-in for the Unity engine: GameObject (components, activity, tags, layers, messages, scene lookup).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal bool m_active = true;
		internal bool m_keepOnLoad;
		// A prefab asset: outside the scene (not run, not found, kept across loads) until instantiated.
		internal bool m_isPrefab;
		readonly Transform m_transform;

		public GameObject() : this("New Game Object") {}
		public GameObject(string name)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			components.Add(m_transform);
			all.Add(this);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		/// <summary>
		/// Any string can be set as the tag here, unlike Unity, which throws when the tag is not
		/// defined in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		// Unity 3 activity: each object's own flag; deactivating stops its behaviours' coroutines.
		public bool active
		{
			get { return m_active; }
			set
			{
				if (m_active == value) return;
				m_active = value;
				if (value) { AwakeHierarchy(); foreach (MonoBehaviour b in Behaviours()) if (b.m_awoken && b.m_enabled) b.Message("OnEnable"); }
				else foreach (MonoBehaviour b in Behaviours()) { Coroutine.StopAll(b); if (b.m_awoken && b.m_enabled) b.Message("OnDisable"); }
			}
		}


		internal List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (Component c in components) if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
			return list;
		}

		// Awake (then OnEnable) for the behaviours of this object and its children not woken yet, on active objects.
		internal void AwakeHierarchy()
		{
			if (m_destroyed || m_isPrefab) return;
			if (m_active) foreach (MonoBehaviour b in Behaviours()) b.Wake();
			foreach (Transform child in m_transform.m_children.ToArray()) child.gameObject.AwakeHierarchy();
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(string type)
		{
			Type t = EngineTypes.Find(type);
			return t == null ? null : GetComponent(t);
		}

		public Component GetComponentInChildren(Type type)
		{
			if (m_active) { Component c = GetComponent(type); if (c != null) return c; }
			foreach (Transform child in m_transform.m_children)
			{
				Component c = child.gameObject.GetComponentInChildren(type);
				if (c != null) return c;
			}
			return null;
		}
		public Component[] GetComponentsInChildren(Type type)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, found);
			return found.ToArray();
		}
		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<Component> found = new List<Component>();
			CollectInChildren(typeof(T), found);
			return found.ConvertAll(c => (T)c).ToArray();
		}
		void CollectInChildren(Type type, List<Component> found)
		{
			if (m_active) foreach (Component c in components) if (type.IsInstanceOfType(c)) found.Add(c);
			foreach (Transform child in m_transform.m_children) child.gameObject.CollectInChildren(type, found);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(string className)
		{
			Type t = EngineTypes.Find(className);
			return t == null ? null : AddComponent(t);
		}
		// [RequireComponent] types are added after the component joins the list (so cycles end), before its Awake.
		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_gameObject = this;
			components.Add(c);
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				b.DefaultStrings();
				if (m_active && !m_isPrefab) b.Wake();
			}
			return c;
		}

		public Animation animation { get { return GetComponent(typeof(Animation)) as Animation; } }
		public AudioSource audio { get { return GetComponent(typeof(AudioSource)) as AudioSource; } }
		public Camera camera { get { return GetComponent(typeof(Camera)) as Camera; } }
		public Collider collider { get { return GetComponent(typeof(Collider)) as Collider; } }
		public Renderer renderer { get { return GetComponent(typeof(Renderer)) as Renderer; } }
		public Rigidbody rigidbody { get { return GetComponent(typeof(Rigidbody)) as Rigidbody; } }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for (Transform t = m_transform; t != null; t = t.m_parent) received |= t.gameObject.Deliver(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		bool Deliver(string methodName, object value)
		{
			bool received = false;
			foreach (MonoBehaviour b in Behaviours()) if (!b.m_destroyed) received |= b.Message(methodName, true, value);
			return received;
		}

		// Find by name, or by a path "a/b/c" ("/a/b": a is a root); active objects only.
		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split(new char[] { '/' }, 2);
			foreach (GameObject go in all.ToArray())
			{
				if (go.name != parts[0] || (name.StartsWith("/") && go.transform.parent != null)) continue;
				Transform t = parts.Length > 1 ? go.transform.Find(parts[1]) : go.transform;
				if (t != null && go.m_active && t.gameObject.m_active) return t.gameObject;
			}
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined only matches nothing and gives an empty array in this
			// stub, unlike Unity, which throws for an undefined tag.
			return all.FindAll(go => go.m_active && go.tag == tag).ToArray();
		}

		internal void MakePrefab()
		{
			m_isPrefab = true;
			all.Remove(this);
			foreach (Transform child in m_transform.m_children) child.gameObject.MakePrefab();
		}

		internal override void EngineDestroy(bool sendMessages)
		{
			if (m_destroyed) return;
			foreach (Component c in components.ToArray()) if (!(c is Transform)) c.EngineDestroy(sendMessages);
			foreach (Transform child in m_transform.m_children.ToArray()) child.gameObject.EngineDestroy(sendMessages);
			if (m_transform.m_parent != null) m_transform.m_parent.m_children.Remove(m_transform);
			m_transform.m_parent = null;
			m_transform.m_destroyed = true;
			m_destroyed = true;
			all.Remove(this);
		}
	}
}
