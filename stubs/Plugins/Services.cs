// Stand-ins for the device's services that are not here: OneSignal push, the Facebook SDK and the
// native popup dialog. The push ids are made on this machine; a dialog waits for the player.
using System;
using UnityEngine;

public static class OneSignal
{
	public static void Init(string appId, string googleProjectNumber, Action<string> notificationReceived) { }
	public static void EnableInAppAlertNotification(bool enable) { }

	public static void GetIdsAvailable(Action<string, string> idsAvailable)
	{
		idsAvailable(Guid.NewGuid().ToString(), Guid.NewGuid().ToString("N"));
	}
}

namespace Facebook.Unity
{
	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(Action onInitComplete, Action<bool> onHideUnity)
		{
			IsInitialized = true;
			onInitComplete();
		}

		public static void ActivateApp() { Debug.Log("[facebook] app activated"); }
	}
}

public enum MNDialogResult { YES, NO }

public class MobileNativeDialog
{
	/// <summary>The dialog on screen, until it is answered.</summary>
	public static MobileNativeDialog Open { get; private set; }
	public event Action<MNDialogResult> OnComplete;

	public MobileNativeDialog(string title, string message, string yes, string no)
	{
		Open = this;
		Debug.Log("[dialog] " + title + ": " + message + " (yes: " + yes + ", no: " + no + ")");
	}

	public void Answer(MNDialogResult result)
	{
		Open = null;
		if (OnComplete != null) OnComplete(result);
	}
}
