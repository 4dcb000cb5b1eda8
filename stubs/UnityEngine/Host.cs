// Stand-in for the Unity engine: the engine's own loop. It keeps the scene's objects, runs
// Awake, OnEnable, Start, Update and coroutines, and loads the scenes that the player registers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	public static class Host
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static List<Component> building;
		static string pendingScene;

		/// <summary>The touches of the coming frame, as the device would report them.</summary>
		public static Touch[] touches = new Touch[0];
		public static bool quit;
		public static string sceneName;
		/// <summary>Raised with every line that the engine prints.</summary>
		public static event Action<string> Printed;
		/// <summary>Raised after each frame's scripts ran, before a requested scene is loaded.</summary>
		public static event Action FrameEnded;

		public static int sceneCount { get { return scenes.Count; } }

		public static void Print(string line)
		{
			Console.WriteLine(line);
			Action<string> printed = Printed;
			if (printed != null) printed(line);
		}

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		internal static void RequestScene(string name)
		{
			if (scenes.ContainsKey(name)) pendingScene = name;
			else Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
		}

		/// <summary>Takes a built object out of the scene: it becomes an asset to instantiate.</summary>
		public static GameObject Prefab(GameObject prefab)
		{
			foreach (GameObject go in Tree(prefab)) {
				go.asset = true;
				objects.Remove(go);
			}
			return prefab;
		}

		public static IEnumerable<GameObject> Roots() { return objects.Where(go => go.transform.parent == null && go.activeSelf).ToList(); }

		internal static IEnumerable<GameObject> Live() { return objects.Where(go => go.activeInHierarchy).ToList(); }

		internal static IEnumerable<GameObject> Tree(GameObject root)
		{
			yield return root;
			foreach (Transform child in root.transform.children.ToList())
				foreach (GameObject go in Tree(child.gameObject)) yield return go;
		}

		/// <summary>One frame: Start where due, Update, coroutines, then a requested scene load.</summary>
		public static void Frame(float deltaTime)
		{
			Time.time += deltaTime;
			Time.timeSinceLevelLoad += deltaTime;
			List<MonoBehaviour> scripts = Live().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
			foreach (MonoBehaviour script in scripts.Where(s => !s.started)) {
				// Start is used up on a script's first live frame even when the script is
				// disabled, so enabling it later never calls Start, whereas Unity calls Start the
				// first time the script is enabled.
				script.started = true;
				if (script && script.enabled) Call(script, "Start");
			}
			foreach (MonoBehaviour script in scripts)
				if (script && script.enabled) Call(script, "Update");
			foreach (MonoBehaviour script in scripts)
				foreach (Coroutine coroutine in script.coroutines.ToList())
					if (!script || (Time.time >= coroutine.resumeAt && !Step(coroutine))) script.coroutines.Remove(coroutine);
			Action ended = FrameEnded;
			if (ended != null) ended();
			if (pendingScene != null) LoadScene();
		}

		static void LoadScene()
		{
			string name = pendingScene;
			pendingScene = null;
			foreach (GameObject go in objects.Where(go => go.transform.parent == null && !go.kept).ToList()) Destroy(go);
			Time.timeSinceLevelLoad = 0f;
			touches = new Touch[0];
			sceneName = name;
			building = new List<Component>();
			try {
				scenes[name]();
			} finally {
				List<Component> built = building;
				building = null;
				foreach (Component component in built) Added(component);
			}
		}

		internal static bool Step(Coroutine coroutine)
		{
			try {
				if (!coroutine.routine.MoveNext()) return false;
			} catch (Exception e) {
				Debug.LogError(e.ToString());
				return false;
			}
			WaitForSeconds wait = coroutine.routine.Current as WaitForSeconds;
			// Anything yielded other than WaitForSeconds, such as a nested coroutine or
			// WaitForEndOfFrame, resumes on the next frame, while Unity waits for a yielded
			// coroutine to finish.
			coroutine.resumeAt = wait == null ? 0f : Time.time + wait.seconds;
			return true;
		}

		static void Call(MonoBehaviour script, string name)
		{
			string key = script.GetType().FullName + "." + name;
			MethodInfo method;
			if (!methods.TryGetValue(key, out method)) {
				for (Type type = script.GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
					method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				methods[key] = method;
			}
			if (method == null) return;
			try {
				object result = method.Invoke(script, null);
				if (result is System.Collections.IEnumerator) script.StartCoroutine((System.Collections.IEnumerator)result);
			} catch (TargetInvocationException e) {
				Debug.LogError(e.InnerException.ToString());
			}
		}

		// Awake and OnEnable for a component that is, or has just become, active.
		internal static void Added(Component component)
		{
			if (building != null) {
				building.Add(component);
				return;
			}
			MonoBehaviour script = component as MonoBehaviour;
			if (script == null || component.gameObject.asset || !component.gameObject.activeInHierarchy) return;
			if (!script.awoken) {
				script.awoken = true;
				Call(script, "Awake");
			}
			if (script && script.enabled) Call(script, "OnEnable");
		}

		internal static void Enabled(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (GameObject child in Tree(go))
				foreach (Component component in child.components.ToList()) Added(component);
		}

		/// <summary>
		/// Objects are marked and dropped at once, and neither OnDisable nor OnDestroy is called,
		/// unlike Unity, which calls both when it destroys an object or unloads a scene.
		/// </summary>
		internal static void Destroy(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go == null) {
				obj.destroyed = true;
				((Component)obj).gameObject.components.Remove((Component)obj);
				return;
			}
			go.transform.SetParent(null);
			foreach (GameObject child in Tree(go).ToList()) {
				child.destroyed = true;
				foreach (Component component in child.components) component.destroyed = true;
				objects.Remove(child);
			}
		}

		// Instantiate: copies the object with its children and components; references inside the
		// original point at the copy's own parts, and each copy gets its own events.
		internal static Object Clone(Object original)
		{
			GameObject source = (original as GameObject) ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = Copy(source, null, map);
			copy.name = source.name + "(Clone)";
			foreach (Component component in map.Values.OfType<Component>().Where(c => !(c is Transform)))
				for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
					foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						object value = field.GetValue(component);
						Object mapped;
						if (value is Object && map.TryGetValue((Object)value, out mapped)) field.SetValue(component, mapped);
						else if (value is UnityEventBase) field.SetValue(component, ((UnityEventBase)value).Copy());
					}
			Enabled(copy);
			return original is GameObject ? copy : map[original];
		}

		static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name) { active = source.active };
			map[source] = copy;
			map[source.transform] = copy.transform;
			// Only position, scale and sizeDelta carry over to the copy's transform, while Unity's
			// Instantiate also copies rotation, anchors and pivot.
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localScale = source.transform.localScale;
			((RectTransform)copy.transform).sizeDelta = ((RectTransform)source.transform).sizeDelta;
			copy.transform.SetParent(parent);
			foreach (Component component in source.components.Where(c => !(c is Transform))) {
				Component clone = component.Copy();
				clone.gameObject = copy;
				MonoBehaviour script = clone as MonoBehaviour;
				if (script != null) {
					script.awoken = script.started = false;
					script.coroutines = new List<Coroutine>();
				}
				copy.components.Add(clone);
				map[component] = clone;
			}
			foreach (Transform child in source.transform.children.ToList()) Copy(child.gameObject, copy.transform, map);
			return copy;
		}
	}
}
