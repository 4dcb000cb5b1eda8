// Stand-in for the Unity engine (UnityEngine): objects, components, scripts and coroutines,
// headless, holding only what the project's scripts use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string objectName;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		static bool IsNull(Object obj) { return (object)obj == null || obj.destroyed; }

		// A destroyed object compares equal to null, as in the engine.
		public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object obj) { return !IsNull(obj); }
		public override bool Equals(object other) { return other == null ? IsNull(this) : ReferenceEquals(this, other); }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Host.Clone(original); }
		public static void Destroy(Object obj) { Host.Destroy(obj); }
		/// <summary>
		/// This marks the root of whatever hierarchy holds the target, whereas Unity keeps only
		/// root objects and warns when given a child.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { ((target as GameObject) ?? ((Component)target).gameObject).transform.root.gameObject.kept = true; }

		public static Object FindObjectOfType(Type type)
		{
			return Host.Live().SelectMany(go => go.components).FirstOrDefault(c => type.IsInstanceOfType(c));
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true, kept, asset;

		public Transform transform { get; private set; }

		public GameObject(string name)
		{
			this.name = name;
			// Every object here gets a RectTransform as its transform, where Unity gives a plain
			// Transform to objects outside the UI.
			transform = new RectTransform { gameObject = this };
			components.Add(transform);
			Host.objects.Add(this);
		}

		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public static GameObject Find(string name) { return Host.Live().FirstOrDefault(go => go.name == name); }

		public T AddComponent<T>() where T : Component
		{
			T component = (T)Activator.CreateInstance(typeof(T), true);
			component.gameObject = this;
			components.Add(component);
			Host.Added(component);
			return component;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>()
		{
			return Host.Tree(this).Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();
		}

		public void SetActive(bool value)
		{
			if (active == value) return;
			active = value;
			// Only activation reaches Host; deactivating just clears the flag, whereas Unity calls
			// OnDisable on the object's active scripts.
			if (value) Host.Enabled(this);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		internal Component Copy() { return (Component)MemberwiseClone(); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1f, 1f, 1f);

		public Transform parent { get { return parentTransform; } }
		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public Vector3 position {
			// World position here is only the sum of local positions up the chain, whereas Unity
			// also applies each parent's rotation and scale.
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		public void SetParent(Transform newParent)
		{
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null) newParent.children.Add(this);
		}

		public Transform Find(string path)
		{
			Transform found = this;
			foreach (string part in path.Split('/')) {
				found = found.children.FirstOrDefault(child => child.name == part);
				if (found == null) return null;
			}
			return found;
		}

		public void SetAsLastSibling()
		{
			if (parentTransform != null) {
				parentTransform.children.Remove(this);
				parentTransform.children.Add(this);
			}
		}

		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal float resumeAt;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal List<Coroutine> coroutines = new List<Coroutine>();

		// Runs the routine to its first yield now, and on from there each frame.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!this || !gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + ((object)gameObject == null ? "" : gameObject.name) + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine { routine = routine };
			if (Host.Step(coroutine)) coroutines.Add(coroutine);
			return coroutine;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
}
