// The player: a console program that plays Unity's part for the scripts. It loads Main, runs
// frames, and takes one command a line from standard input, printing what a user would see.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Player
{
	public const string Commands = "scene NAME | type OBJECT TEXT | click METHOD [ARG] | press OBJECT [N] | answer yes|no | tap X Y [COUNT] | swipe X1 Y1 X2 Y2 | scroll Y | wait SECONDS | show | quit";
	static readonly Stopwatch clock = Stopwatch.StartNew();
	static double lastFrame;
	static string shownBox;

	public static void Main()
	{
		Start();
		Console.WriteLine("Commands: " + Commands);
		string line;
		while (!Host.quit && (line = Console.ReadLine()) != null && line.Trim() != "quit") Execute(line);
	}

	public static void Start()
	{
		Scenes.Register();
		// The handler is hooked before Main loads, so a box shown in Main's first frames is
		// printed too.
		Host.FrameEnded += PrintBox;
		Application.LoadLevel("Main");
		Settle();
	}

	static void Frame()
	{
		double now = clock.Elapsed.TotalSeconds;
		// The first frame's delta counts from the stopwatch's start, because lastFrame begins at
		// 0. If Start comes 0.3 s after launch, that frame gets 0.3 s.
		Host.Frame((float)(now - lastFrame));
		lastFrame = now;
		// The sleep keeps the loop from spinning, so every frame's delta is at least 5 ms.
		Thread.Sleep(5);
	}

	public static void Frames(double seconds)
	{
		double end = clock.Elapsed.TotalSeconds + seconds;
		// At least one frame always runs, so "wait 0" or a negative wait still moves the scene on
		// by one frame.
		do Frame(); while (clock.Elapsed.TotalSeconds < end);
	}

	// A moment of frames, longer while the loading overlay waits for the server.
	static void Settle()
	{
		Frames(0.2);
		double end = clock.Elapsed.TotalSeconds + 10;
		while (Loading() && clock.Elapsed.TotalSeconds < end) Frame();
	}

	static bool Loading()
	{
		LoadingPanel loading = UnityEngine.Object.FindObjectOfType(typeof(LoadingPanel)) as LoadingPanel;
		// This is Unity's Object-to-bool test, which is false when the scene has no LoadingPanel.
		return loading && loading.loadingPanelObject.activeSelf;
	}

	static void PrintBox()
	{
		ModalPanel modal = UnityEngine.Object.FindObjectOfType(typeof(ModalPanel)) as ModalPanel;
		string box = null;
		if (modal && modal.modalPanelObject.activeSelf)
			box = "[box] " + modal.titleText.text + ": " + modal.messageText.text + " " + string.Join(" ", Buttons(modal.modalPanelObject.transform));
		// A box prints once when it appears or changes. shownBox goes back to null when the box
		// hides, so the same box shown again prints again.
		if (box != null && box != shownBox) Host.Print(box);
		shownBox = box;
	}

	static IEnumerable<string> Buttons(Transform parent)
	{
		// Each button needs a Text among its children, and the first one found is its label.
		return parent.GetComponentsInChildren<Button>().Select(b => "[" + b.name + ": " + b.GetComponentsInChildren<Text>()[0].text + "]");
	}

	static IEnumerable<GameObject> Tree(IEnumerable<GameObject> roots)
	{
		// The walk is depth first, with each object before its children. An inactive object hides
		// its whole subtree.
		foreach (GameObject go in roots.Where(go => go.activeSelf)) {
			yield return go;
			foreach (GameObject child in Tree(go.transform.Cast<Transform>().Select(t => t.gameObject))) yield return child;
		}
	}

	static void Touch(TouchPhase phase, float x, float y)
	{
		// The touch lasts exactly one frame, and the frames after it see none.
		Host.touches = new[] { new UnityEngine.Touch { phase = phase, position = new Vector2(x, y) } };
		Frame();
		Host.touches = new UnityEngine.Touch[0];
	}

	public static void Execute(string line)
	{
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return;
		// Each word after the command is read as a number, with 0 where it doesn't parse: "tap 12
		// x" gives 12 and 0.
		float[] numbers = words.Skip(1).Select(w => { float f; return float.TryParse(w, out f) ? f : 0f; }).ToArray();
		// This is the text after the second word, with inner spaces kept: "type Username a b"
		// gives "a b".
		string rest = words.Length > 2 ? line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries)[2] : "";
		switch (words[0]) {
		case "scene": Application.LoadLevel(words[1]); break;
		case "type":
			GameObject field = GameObject.Find(words[1]);
			if (field && field.GetComponent<InputField>() != null) field.GetComponent<InputField>().text = rest;
			else Console.WriteLine("No input field " + words[1]);
			break;
		case "click": Click(words[1], words.Length > 2 ? rest : null); break;
		case "press":
			Button button = Tree(Host.Roots()).Where(go => go.name == words[1]).Select(go => go.GetComponent<Button>()).Where(b => b != null)
				.Skip(words.Length > 2 ? int.Parse(words[2]) - 1 : 0).FirstOrDefault();
			if (button) button.onClick.Invoke();
			else Console.WriteLine("No button " + words[1]);
			break;
		case "answer":
			// Any word other than yes answers no.
			if (MobileNativeDialog.Open != null) MobileNativeDialog.Open.Answer(words[1] == "yes" ? MNDialogResult.YES : MNDialogResult.NO);
			else Console.WriteLine("No dialog open");
			break;
		case "tap":
			// The count is a float and the loop runs while i is below it, so 2.5 gives 3 taps.
			// Each tap is a Began frame followed by an Ended frame.
			for (int i = 0; i < (numbers.Length > 2 ? numbers[2] : 1); i++) {
				Touch(TouchPhase.Began, numbers[0], numbers[1]);
				Touch(TouchPhase.Ended, numbers[0], numbers[1]);
			}
			break;
		case "swipe":
			Touch(TouchPhase.Began, numbers[0], numbers[1]);
			Touch(TouchPhase.Ended, numbers[2], numbers[3]);
			break;
		case "scroll":
			if (Scenes.Scroll != null) Scenes.Scroll(numbers[0]);
			else Console.WriteLine("Nothing scrolls here");
			break;
		case "wait": Frames(numbers[0]); break;
		case "show": Show(); break;
		default: Console.WriteLine("Commands: " + Commands); return;
		}
		// Every command ends with a settle, so loading and replies show before the next line is
		// read. An unknown command returns above and skips it.
		Settle();
	}

	// Calls a public method of a script in the scene, as a button wired in the editor would.
	static void Click(string name, string argument)
	{
		// The first script in root order that has a public instance method of that name wins. The
		// method must take no parameter when no ARG is given, and exactly one when it is.
		foreach (MonoBehaviour script in Host.Roots().SelectMany(go => go.GetComponentsInChildren<MonoBehaviour>())) {
			MethodInfo method = script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
				.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == (argument == null ? 0 : 1));
			if (method == null) continue;
			object[] arguments = new object[method.GetParameters().Length];
			if (argument != null) {
				Type type = method.GetParameters()[0].ParameterType;
				// Any other parameter type needs a public static Parse(string), so "3" for an int
				// parameter becomes 3.
				arguments[0] = type == typeof(string) ? argument : type.GetMethod("Parse", new[] { typeof(string) }).Invoke(null, new object[] { argument });
			}
			try {
				object result = method.Invoke(script, arguments);
				if (method.ReturnType != typeof(void)) Console.WriteLine("-> " + result);
			} catch (TargetInvocationException e) {
				// An exception from inside the method is logged as an error and the player carries
				// on.
				UnityEngine.Debug.LogError(e.InnerException.ToString());
			}
			return;
		}
		Console.WriteLine("No script here has a public method " + name);
	}

	static void Show()
	{
		Console.WriteLine("-- " + Host.sceneName);
		foreach (GameObject go in Tree(Host.Roots())) {
			InputField input = go.GetComponent<InputField>();
			Text text = go.GetComponent<Text>();
			Scrollbar bar = go.GetComponent<Scrollbar>();
			if (input != null) Console.WriteLine(go.name + ": [" + input.text + "]");
			if (text != null) Console.WriteLine(go.name + ": " + text.text);
			if (bar != null) Console.WriteLine(go.name + ": size " + bar.size.ToString("F2") + ", value " + bar.value.ToString("F2"));
		}
		if (MobileNativeDialog.Open != null) Console.WriteLine("(a dialog is open: answer yes or no)");
	}
}
