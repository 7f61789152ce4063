// Stand-in for the Heyzap ads SDK: after HeyzapAds.Start, Fetch makes an ad of its kind available;
// Show plays it at once, reporting "show", then for the rewarded kind "incentivized_result_complete",
// then "hide" through the display listener (or "failed" when none was fetched), and uses the ad up.
using System;
using UnityEngine;

namespace Heyzap
{
	public static class HeyzapAds
	{
		public const int FLAG_NO_OPTIONS = 0;

		internal static bool Started;

		public static void Start(string publisherId, int flags)
		{
			Started = true;
			Debug.Log("Heyzap: started for publisher " + publisherId);
		}

		public static void ShowMediationTestSuite()
		{
			Debug.Log("Heyzap: would show the mediation test suite");
		}
	}

	public static class HZDemographics
	{
		public enum Gender
		{
			MALE
		}

		// No ad here is targeted, so the gender goes nowhere.
		public static void SetUserGender(Gender gender)
		{
		}
	}

	// One kind of ad: whether one is fetched, and who hears about it.
	internal class AdSlot
	{
		private readonly string m_kind;
		private readonly bool m_rewarded;
		private bool m_available;

		public Action<string, string> Listener;

		public AdSlot(string kind, bool rewarded)
		{
			m_kind = kind;
			m_rewarded = rewarded;
		}

		public bool IsAvailable
		{
			get { return m_available; }
		}

		public void Fetch()
		{
			if (!HeyzapAds.Started)
			{
				Debug.Log("Heyzap: " + m_kind + " not fetched, HeyzapAds.Start was not called");
				return;
			}
			if (m_available) { return; }
			m_available = true;
			Report("available");
		}

		public void Show()
		{
			if (!m_available)
			{
				Debug.Log("Heyzap: no " + m_kind + " fetched to show");
				Report("failed");
				return;
			}
			m_available = false;
			Debug.Log("Heyzap: showing " + m_kind);
			Report("show");
			if (m_rewarded) { Report("incentivized_result_complete"); }
			Report("hide");
		}

		private void Report(string state)
		{
			if (Listener != null) { Listener(state, "default"); }
		}
	}

	public static class HZInterstitialAd
	{
		public delegate void AdDisplayListener(string state, string tag);

		private static readonly AdSlot s_slot = new AdSlot("interstitial", false);

		public static void Fetch() { s_slot.Fetch(); }
		public static void Show() { s_slot.Show(); }
		public static bool IsAvailable() { return s_slot.IsAvailable; }

		public static void SetDisplayListener(AdDisplayListener listener)
		{
			s_slot.Listener = listener == null ? null : new Action<string, string>(listener);
		}
	}

	public static class HZVideoAd
	{
		public delegate void AdDisplayListener(string state, string tag);

		private static readonly AdSlot s_slot = new AdSlot("video", false);

		public static void Fetch() { s_slot.Fetch(); }
		public static void Show() { s_slot.Show(); }
		public static bool IsAvailable() { return s_slot.IsAvailable; }

		public static void SetDisplayListener(AdDisplayListener listener)
		{
			s_slot.Listener = listener == null ? null : new Action<string, string>(listener);
		}
	}

	public static class HZIncentivizedAd
	{
		public delegate void AdDisplayListener(string state, string tag);

		private static readonly AdSlot s_slot = new AdSlot("rewarded video", true);

		public static void Fetch() { s_slot.Fetch(); }
		public static void Show() { s_slot.Show(); }
		public static bool IsAvailable() { return s_slot.IsAvailable; }

		public static void SetDisplayListener(AdDisplayListener listener)
		{
			s_slot.Listener = listener == null ? null : new Action<string, string>(listener);
		}
	}
}
