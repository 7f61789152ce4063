/*
 * Wraps the Heyzap ad SDK for interstitial, video and rewarded-video ads. Start initialises the
 * SDK, builds one display listener per ad kind and prefetches all three. Each listener fetches
 * again after its ad hides or fails, so the next Show usually has an ad ready. The interstitial
 * listener mutes music during ad audio and then restores the earlier state. The rewarded listener
 * sends completion to the reward callback and closing or failure to the closed callback.
 * CountAndShowAds uses a stored counter to show an interstitial only every few calls.
 */
using UnityEngine;
using System;

public class MarketingManager : MonoBehaviour, ISingletonManager
{		
	//===========================
	// STATIC Member Variables
	//===========================
	public const string ADS_ENABLED_TAG = "ADS_ENABLED_TAG";
	public const string ADS_COUNTER_TAG = "ADS_COUNTER_TAG";
    

	//===========================
	// Member Variables
	//===========================

	private static MarketingManager instance = null;

	private Heyzap.HZIncentivizedAd.AdDisplayListener m_cbRewardedAdListener;
	private Heyzap.HZInterstitialAd.AdDisplayListener m_cbInterstitialAdListener;
	private Heyzap.HZVideoAd.AdDisplayListener m_cbVideoAdListener;

	private Action m_cbRewardAction;
	private Action m_cbClosedAction;

	private bool m_bMuted;

	//===========================
	// Getter / Setters
	//===========================

	public bool IsEnabled
	{
		get
		{
			// Stored as 1 or 0; with no stored value, ads count as disabled.
			return StorageManager.GetInt(ADS_ENABLED_TAG, 0) > 0;
		}
		set
		{
			StorageManager.SetInt(ADS_ENABLED_TAG, value ? 1 : 0);
		}
	}

	//===========================
	// Member Actions
	//===========================

	//SINGLETON
	public static MarketingManager GetInstance()
	{
		return instance;
	}

	public void Awake()
    {								
		DebugManager.Print("MarketingManager::Awake()");

		if(instance == null)
		{ 
			instance = this; 
		}		
		else
		{ 
			// Only the duplicate component is removed, not its GameObject.
			DestroyImmediate (this);
		}
	}

    private void Start()
    {
		Heyzap.HZDemographics.SetUserGender(Heyzap.HZDemographics.Gender.MALE);
		Heyzap.HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", Heyzap.HeyzapAds.FLAG_NO_OPTIONS);


		// The listeners exist before the first Fetch; each Show method attaches its listener just
		// before displaying.
		m_cbInterstitialAdListener = (string state, string tag) =>
		{
			switch (state)
			{
				case "failed":
				case "fetch_failed":
					Heyzap.HZInterstitialAd.Fetch();
				break;

				case "available":
				case "click":
                    break;

				case "show":
					break;

                case "audio_starting":
					TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Adverts, new string[]{"EndGameInterstitial", "Start"});
					// Saves the mute state before muting, so a player who had muted music is not
					// unmuted afterwards.
					m_bMuted = SoundManager.GetInstance().IsMusicMuted();
					SoundManager.GetInstance().SetMusicMuted(true);
				break;

				case "audio_finished":
					SoundManager.GetInstance().SetMusicMuted(m_bMuted);
				break;

                case "hide":
					TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Adverts, new string[]{"EndGameInterstitial", "End"});
					SoundManager.GetInstance().SetMusicMuted(m_bMuted);
					Heyzap.HZInterstitialAd.Fetch();
					break;				
			}
		};

		m_cbVideoAdListener = (string state, string tag) =>
		{
			switch (state)
			{
				case "hide":
				case "failed":
				case "fetch_failed":
					Heyzap.HZVideoAd.Fetch();
					break;
			}
		};

		m_cbRewardedAdListener = (string state, string tag) =>
		{
			switch (state)
			{
				case "hide":
				case "failed":
				case "fetch_failed":
					// Closed or failed before its reward: the caller undoes what it set up for the video.
					Action cbClosed = m_cbClosedAction;
					// Cleared before the call, so a second hide or failure event cannot run it
					// twice.
					m_cbClosedAction = null;
					if (cbClosed != null)
					{
						cbClosed();
					}
					Heyzap.HZIncentivizedAd.Fetch();
					break;

				case "incentivized_result_complete":
					// Cleared so the hide that follows a completed reward does not also run the
					// closed callback.
					m_cbClosedAction = null;
					if (m_cbRewardAction != null)
					{
						m_cbRewardAction();
					}
					break;
			}
		};

		Heyzap.HZInterstitialAd.Fetch();
		Heyzap.HZVideoAd.Fetch();
		Heyzap.HZIncentivizedAd.Fetch();
    }

	public void Update()
	{
	}

	//Observer
	public void OnReceive(MetaManager.ManagerMessage message)
	{
		DebugManager.Print("MarketingManager::OnReceive()", message);
		if (message.MessageType == MetaManager.MessageType.LoadingComplete)
		{
		}
	}

	public void Test()
	{
		Heyzap.HeyzapAds.ShowMediationTestSuite();
	}

	public bool IsInterstitialAvailable()
	{
		return Heyzap.HZInterstitialAd.IsAvailable();
	}

	public bool IsVideoAvailable()
	{
		return Heyzap.HZVideoAd.IsAvailable();
	}

	public bool IsRewardVideoAvailable()
	{
		return Heyzap.HZIncentivizedAd.IsAvailable();
	}
	
	public void ShowInterstitial()
    {
		// hide puts the music back as it was, also for an ad that sends no audio events
		m_bMuted = SoundManager.GetInstance().IsMusicMuted();
		Heyzap.HZInterstitialAd.SetDisplayListener(m_cbInterstitialAdListener);
		Heyzap.HZInterstitialAd.Show();
    }

	public void ShowVideo()
    {		
		Heyzap.HZVideoAd.SetDisplayListener(m_cbVideoAdListener);
		Heyzap.HZVideoAd.Show();
    }

	public void ShowRewardVideo(Action rewardAction, Action closedAction = null)
	{
		m_cbRewardAction = rewardAction;
		m_cbClosedAction = closedAction;
		Heyzap.HZIncentivizedAd.SetDisplayListener(m_cbRewardedAdListener);
		Heyzap.HZIncentivizedAd.Show();
	}
	
    public void CountAndShowAds()
    {
        // Suppose ADS_FREQUENCY is 2 and the counter starts at 0. Successive calls move it 0→1 and
        // 1→2, and at 2 an available interstitial is shown and the counter resets, so an ad shows
        // on every third call. While no interstitial is available, the counter keeps rising.
        if (StorageManager.GetInt(ADS_COUNTER_TAG) >= SettingsManager.GetInstance().Get("ADS_FREQUENCY", 2) &&
            IsInterstitialAvailable())
        {
            Debug.Log("MarketingManager::CountAndShowAds - Showing Interstitial");
            ShowInterstitial();
            StorageManager.SetInt(ADS_COUNTER_TAG, 0);
        }
        else
        {
            Debug.Log("MarketingManager::CountAndShowAds - Showing Nothing - Counter=" + StorageManager.GetInt(ADS_COUNTER_TAG));
            StorageManager.SetInt(ADS_COUNTER_TAG, StorageManager.GetInt(ADS_COUNTER_TAG) + 1);
        }
    }
}
