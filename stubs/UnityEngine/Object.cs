// A stand-in for the Unity engine, not the engine: objects, components and the scene tree that the
// effect scripts run in.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's objects, components and scene tree: a destroyed object compares equal to
	/// null, adding a MonoBehaviour registers it with PlayerLoop and sends Awake then OnEnable, and
	/// Destroy acts at once, where Unity waits for the end of the frame.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menu_name)
		{
		}
	}

	public class Object
	{
		private static int ms_next_id = 0;
		private readonly int m_id = ++ms_next_id;
		internal bool m_destroyed = false;

		public string name { get; set; }

		public int GetInstanceID()
		{
			return m_id;
		}

		public static void Destroy(Object obj)
		{
			DestroyImmediate(obj);
		}

		// Destroying is done at once; a destroyed object then equals null, as in Unity.
		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			obj.OnDestroyObject();
		}

		internal virtual void OnDestroyObject()
		{
			m_destroyed = true;
		}

		private static bool IsNull(Object obj)
		{
			return (object)obj == null || obj.m_destroyed;
		}

		public static implicit operator bool(Object obj)
		{
			return !IsNull(obj);
		}

		public static bool operator ==(Object a, Object b)
		{
			bool a_null = IsNull(a), b_null = IsNull(b);
			if (a_null || b_null) return a_null && b_null;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return this == (other as Object);
		}

		public override int GetHashCode()
		{
			return m_id;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}

		internal override void OnDestroyObject()
		{
			base.OnDestroyObject();
			gameObject.m_components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
		private static readonly Dictionary<(Type, string), MethodInfo> ms_messages = new Dictionary<(Type, string), MethodInfo>();
		internal bool m_started = false;

		// A message is found by name on the class or any base class, private ones included; a
		// virtual one dispatches to the override.
		internal void SendMessage(string message)
		{
			MethodInfo method;
			var key = (GetType(), message);
			if (!ms_messages.TryGetValue(key, out method)) {
				for (Type type = GetType(); type != null && method == null; type = type.BaseType) {
					method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				ms_messages[key] = method;
			}
			// A missing method is skipped silently, and only this behaviour receives it; Unity's
			// SendMessage reaches every script on the GameObject and by default logs an error when
			// none receives it.
			if (method != null) {
				try {
					method.Invoke(this, null);
				} catch (TargetInvocationException e) {
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
		}

		internal override void OnDestroyObject()
		{
			SendMessage("OnDisable");
			SendMessage("OnDestroy");
			base.OnDestroyObject();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();

		public Transform transform { get; private set; }
		public int layer { get; set; }

		public GameObject()
		{
			name = "New Game Object";
			transform = new Transform();
			transform.gameObject = this;
			m_components.Add(transform);
		}

		public Component AddComponent(Type type)
		{
			if (type == null) return null;
			var component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			m_components.Add(component);
			var behaviour = component as MonoBehaviour;
			if (behaviour != null) {
				PlayerLoop.Add(behaviour);
				behaviour.SendMessage("Awake");
				behaviour.SendMessage("OnEnable");
			}
			return component;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public T GetComponent<T>() where T : class
		{
			foreach (var component in m_components) {
				T found = component as T;
				if (found != null) return found;
			}
			return null;
		}

		// Components first, then the children depth first; then it leaves its parent.
		internal override void OnDestroyObject()
		{
			m_destroyed = true;
			for (int i = m_components.Count - 1; i >= 0; i--) {
				if (i < m_components.Count && m_components[i] != transform) DestroyImmediate(m_components[i]);
			}
			for (int i = transform.childCount - 1; i >= 0; i--) {
				DestroyImmediate(transform.GetChild(i).gameObject);
			}
			transform.parent = null;
			transform.m_destroyed = true;
		}
	}
}
