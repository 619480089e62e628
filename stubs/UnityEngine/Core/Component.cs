// Stand-in for the Unity engine: Component and Behaviour (the parts attached to a GameObject), and type lookup by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

		public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
		public T GetComponent<T>() where T : Component { return m_gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }
		public Component GetComponentInChildren(Type type) { return m_gameObject.GetComponentInChildren(type); }
		public T[] GetComponentsInChildren<T>() where T : Component { return m_gameObject.GetComponentsInChildren<T>(); }

		public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }

		public Animation animation { get { return m_gameObject.animation; } }
		public AudioSource audio { get { return m_gameObject.audio; } }
		public Camera camera { get { return m_gameObject.camera; } }
		public Collider collider { get { return m_gameObject.collider; } }
		public Light light { get { return GetComponent(typeof(Light)) as Light; } }
		public Renderer renderer { get { return m_gameObject.renderer; } }
		public Rigidbody rigidbody { get { return m_gameObject.rigidbody; } }
		public ParticleEmitter particleEmitter { get { return GetComponent(typeof(ParticleEmitter)) as ParticleEmitter; } }

		// Engine components override these: once a frame (after LateUpdate) on active objects, and after Instantiate copied the fields.
		internal virtual void EngineFrame(float deltaTime) {}
		internal virtual void EngineCloned(Component original) {}

		internal override void EngineDestroy(bool sendMessages)
		{
			// Destroying a Transform silently does nothing in this stub, unlike Unity, which
			// refuses and logs an error.
			if (m_destroyed || this is Transform) return;
			m_gameObject.components.Remove(this);
			m_destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				MonoBehaviour b = this as MonoBehaviour;
				if (b != null && b.m_awoken && m_gameObject.active) b.Message(value ? "OnEnable" : "OnDisable");
			}
		}
	}

	// Component types by class name (Name or FullName) in every loaded assembly; null when unknown.
	internal static class EngineTypes
	{
		static readonly Dictionary<string, Type> found = new Dictionary<string, Type>();
		static readonly Dictionary<string, int> missed = new Dictionary<string, int>();

		internal static Type Find(string name)
		{
			Type type;
			if (found.TryGetValue(name, out type)) return type;
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			int seen;
			if (missed.TryGetValue(name, out seen) && seen == assemblies.Length) return null;
			foreach (Assembly a in assemblies)
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
					if (t != null && (t.FullName == name || (t.Name == name && type == null)) && typeof(Component).IsAssignableFrom(t))
					{
						if (t.FullName == name) { found[name] = t; return t; }
						type = t;
					}
			}
			if (type != null) found[name] = type; else missed[name] = assemblies.Length;
			return type;
		}
	}
}
