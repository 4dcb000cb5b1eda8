// Stand-in for the Unity engine: values, time, input, screen, camera, animator, resources, the
// application and the Android bridge, headless. What a device would show is printed instead.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
		public override string ToString() { return "(" + x + ", " + y + ")"; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
	}

	public struct Color32
	{
		public byte r, g, b, a;
		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public override string ToString() { return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")"; }
	}

	public struct Resolution { public int width, height; }

	public enum ScreenOrientation { Portrait, LandscapeLeft }

	public static class SleepTimeout { public const int NeverSleep = -1; }

	public static class Screen { public static int sleepTimeout; }

	public static class Time
	{
		public static float time { get; internal set; }
		public static float timeSinceLevelLoad { get; internal set; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public TouchPhase phase;
		public Vector2 position;
	}

	public static class Input
	{
		public static Touch[] touches { get { return Host.touches; } }
	}

	public static class Debug
	{
		public static void Log(object message) { Host.Print(message == null ? "Null" : message.ToString()); }
		public static void LogError(object message) { Host.Print("Error: " + message); }
	}

	public static class Application
	{
		public static int levelCount { get { return Host.sceneCount; } }
		public static void LoadLevel(string name) { Host.RequestScene(name); }
		public static void OpenURL(string url) { Host.Print("[open] " + url); }

		public static void Quit()
		{
			Host.Print("[quit]");
			Host.quit = true;
		}
	}

	public class Camera : Behaviour
	{
		/// <summary>
		/// Any Camera in the scene is returned, tagged or not, whereas Unity's Camera.main gives
		/// the first enabled camera tagged MainCamera, or null.
		/// </summary>
		public static Camera main { get { return (Camera)Object.FindObjectOfType(typeof(Camera)); } }
		/// <summary>
		/// The sizes are fixed whatever the screen, unlike Unity, where they are the camera's
		/// actual viewport in pixels.
		/// </summary>
		public int pixelWidth { get { return 1080; } }
		public int pixelHeight { get { return 1920; } }
		// World and screen units are the same here: one unit is one pixel.
		public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
	}

	public static class RectTransformUtility
	{
		// The rectangle is centred on the transform's position, sizeDelta wide and high.
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector3 centre = rect.position;
			// The cam argument, rotation and scale are not used here, while Unity maps the point
			// through cam onto the rectangle's transformed corners.
			return Math.Abs(screenPoint.x - centre.x) <= rect.sizeDelta.x / 2 && Math.Abs(screenPoint.y - centre.y) <= rect.sizeDelta.y / 2;
		}
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		public void SetBool(string name, bool value) { bools[name] = value; }
		/// <summary>
		/// A name never set reads false without a message, whereas Unity logs a warning that the
		/// parameter does not exist.
		/// </summary>
		public bool GetBool(string name) { bool value; return bools.TryGetValue(name, out value) && value; }
		public void SetTrigger(string name) { Host.Print("[animation] " + gameObject.name + ": " + name); }
	}

	public static class Resources
	{
		static readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

		// No art ships here: every resource is a blank placeholder object.
		public static Object Load(string path)
		{
			GameObject asset;
			// Unity returns null for a path with no resource, but here any path yields an object,
			// cached so that the same path gives the same object.
			if (!loaded.TryGetValue(path, out asset)) loaded[path] = asset = Host.Prefab(new GameObject(path));
			return asset;
		}
	}

	public delegate void AndroidJavaRunnable();

	// No Android here: calls are printed, and runnables handed over are run.
	public class AndroidJavaObject : IDisposable
	{
		readonly string className;
		public AndroidJavaObject(string className) { this.className = className; }

		public T GetStatic<T>(string fieldName)
		{
			Host.Print("[android] " + className + "." + fieldName);
			return (T)(object)new AndroidJavaObject(className + "." + fieldName);
		}

		public void Call(string methodName, params object[] args)
		{
			Host.Print("[android] " + className + "." + methodName + "(" + string.Join(", ", args.Select(a => a is AndroidJavaRunnable ? "runnable" : a)) + ")");
			foreach (AndroidJavaRunnable runnable in args.OfType<AndroidJavaRunnable>()) runnable();
		}

		public T Call<T>(string methodName, params object[] args)
		{
			Call(methodName, args);
			// A new AndroidJavaObject comes back whatever T is, so asking for string, int or bool
			// throws InvalidCastException; Unity converts the Java result to T, as it does for
			// GetStatic.
			return (T)(object)new AndroidJavaObject(className + "." + methodName + "()");
		}

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
