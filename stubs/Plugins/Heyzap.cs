// Stand-in for the Heyzap ad service: no ads are served here. Showing an ad prints it and tells
// the listener what a watched ad would.
using UnityEngine;

namespace Heyzap
{
	public static class HeyzapAds
	{
		public const int FLAG_NO_OPTIONS = 0;
		public static void Start(string publisherId, int flags) { Debug.Log("[ads] started"); }
		public static void ShowMediationTestSuite() { Debug.Log("[ads] mediation test suite"); }
	}

	public class HZBannerShowOptions
	{
		public string Position;
	}

	public static class HZBannerAd
	{
		public static void Hide() { }
		public static void ShowWithOptions(HZBannerShowOptions options) { Debug.Log("[ads] banner at the " + options.Position); }
	}

	public static class HZInterstitialAd
	{
		public delegate void AdDisplayListener(string adState, string adTag);
		static AdDisplayListener listener;

		public static void SetDisplayListener(AdDisplayListener displayListener) { listener = displayListener; }
		/// <summary>
		/// Reports "available" at once, inside the call. Heyzap's Fetch loads over the network and
		/// reports later.
		/// </summary>
		public static void Fetch() { if (listener != null) listener("available", null); }

		public static void Show()
		{
			Debug.Log("[ads] interstitial ad");
			if (listener == null) return;
			listener("show", null);
			listener("hide", null);
		}
	}

	public static class HZIncentivizedAd
	{
		public delegate void AdDisplayListener(string adState, string adTag);
		static AdDisplayListener listener;

		public static void SetDisplayListener(AdDisplayListener displayListener) { listener = displayListener; }
		public static void Fetch() { if (listener != null) listener("available", null); }

		public static void Show()
		{
			Debug.Log("[ads] rewarded video ad");
			if (listener == null) return;
			listener("show", null);
			listener("incentivized_result_complete", null);
			listener("hide", null);
		}
	}
}
