// Stand-in for the Unity engine: MonoBehaviour (messages by reflection, coroutines) and SendMessageOptions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_started;

		/// <summary>
		/// This starts even when the GameObject is inactive; Unity refuses that with an error and
		/// returns null.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutine.Start(this, routine, null); }
		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = Messages.Find(GetType(), methodName, false, null);
			IEnumerator routine = m == null ? null : m.Invoke(this, null) as IEnumerator;
			if (routine != null) return Coroutine.Start(this, routine, methodName);
			Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
			return null;
		}
		public void StopCoroutine(string methodName) { Coroutine.Stop(this, methodName); }

		// Serialized public string fields are "" in Unity, never null.
		internal void DefaultStrings()
		{
			foreach (FieldInfo f in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
				if (f.FieldType == typeof(string) && !f.IsInitOnly && f.GetValue(this) == null) f.SetValue(this, "");
		}

		internal void Wake()
		{
			if (m_awoken) return;
			m_awoken = true;
			Message("Awake");
			if (m_enabled && !m_destroyed) Message("OnEnable");
		}

		internal bool Message(string name) { return Message(name, false, null); }
		// Calls the most-derived method of that name (any visibility); a parameterless one also takes a message with an argument.
		internal bool Message(string name, bool hasArg, object arg)
		{
			MethodInfo m = Messages.Find(GetType(), name, hasArg, arg);
			if (m == null) return false;
			try
			{
				object result = m.Invoke(this, m.GetParameters().Length == 1 ? new object[] { arg } : null);
				if (result is IEnumerator && !m_destroyed) StartCoroutine((IEnumerator)result);
			}
			catch (TargetInvocationException e) { Debug.Exception(e.InnerException); }
			return true;
		}

		internal override void EngineDestroy(bool sendMessages)
		{
			if (m_destroyed) return;
			if (sendMessages && m_awoken)
			{
				if (m_enabled && m_gameObject.active) Message("OnDisable");
				Message("OnDestroy");
			}
			Coroutine.StopAll(this);
			base.EngineDestroy(sendMessages);
		}
	}

	static class Messages
	{
		static readonly Dictionary<(Type, string, bool, Type), MethodInfo> cache = new Dictionary<(Type, string, bool, Type), MethodInfo>();

		internal static MethodInfo Find(Type type, string name, bool hasArg, object arg)
		{
			var key = (type, name, hasArg, arg == null ? null : arg.GetType());
			MethodInfo found;
			if (cache.TryGetValue(key, out found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo none = null;
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0) none = m;
					else if (ps.Length == 1 && hasArg && found == null &&
						(arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) found = m;
				}
				if (found == null) found = none;
			}
			cache[key] = found;
			return found;
		}
	}
}
