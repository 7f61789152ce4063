using UnityEngine;
using System.Collections.Generic;
using System;

using SA.IOSNative.StoreKit;
using SA.Common.Models;
using SA.Common.Pattern;

public class AppleManager : MonoBehaviour 
{
	
	static AppleManager instance = null;

	bool m_bMatchStarted;
	public bool WaitingForMatch = false;
	int m_nMinimumPlayers = 2;
	int m_nMaximumPlayers = 2;
	string m_strInvitationMessage = "Come play with me!";

	System.Action m_cbTimeOut = null;
	float m_fStartTime;
	bool m_bLoggingIn;
	string m_strOpponentName;
	string m_strUsername;

	String[] m_arrOthersIds;
	
	public const string GOLDEN_HAT_ID = "com.lanvalia.battlegolfonline.goldenhat";
	
	GK_Leaderboard m_objLeaderboard;
	private List<LeaderboardData> m_arrLeaderboardData;
	private List<AchievementDataOld> m_arrAchievementData;
	private System.Diagnostics.Stopwatch m_swNotifications = new System.Diagnostics.Stopwatch();
	
	private DateTime m_datLastFreeChest;
	private bool m_bLessThanOneHourRemaining = false;
	private TimeSpan m_tsOneHour;
	
	private void Awake () 
	{
		DebugManager.Print ("AppleManager::Awake()");
		if(instance == null)
		{
			instance = this;
		}
		else
		{
			DestroyImmediate(this);
		}
		m_tsOneHour = new TimeSpan(1, 0, 0);
	}
	
	private void Start ()
	{
		Invoke("ScheduleAllNotifications", 20.0f);
		m_swNotifications.Start();
		
		if(StorageManager.HasKey("LAST_FREE_CHEST"))
		{
			m_datLastFreeChest = DateTime.FromBinary(Convert.ToInt64(StorageManager.GetString("LAST_FREE_CHEST", string.Empty)));
		}
		
		
		m_arrLeaderboardData = new List<LeaderboardData>();
		m_arrAchievementData = new List<AchievementDataOld>();
		
		GameCenterManager.OnAuthFinished += OnAuthFinished; //must subscribe to this event for authenticate() callback
		GameCenterManager.OnScoreSubmitted += OnScoreSubmitted; //must subscribe to this event  for score submit api
		GameCenterManager.OnLeadrboardInfoLoaded += OnLeadrboardInfoLoaded;
		GameCenterManager.OnScoresListLoaded += OnScoresListLoaded;
		GameCenterManager.OnAchievementsLoaded += OnAchievementsLoaded; //must subscribe to this event  for achievements load api


		PaymentManager.Instance.AddProductId(GOLDEN_HAT_ID);
		PaymentManager.OnVerificationComplete += HandleOnVerificationComplete;
		PaymentManager.OnStoreKitInitComplete += OnStoreKitInitComplete;
		
		PaymentManager.OnTransactionComplete += OnTransactionComplete;
		PaymentManager.OnRestoreComplete += OnRestoreComplete;
		PaymentManager.Instance.LoadStore(false);
		
		
		ISN_ReplayKit.ActionRecordStarted += HandleActionRecordStarted;
		ISN_ReplayKit.ActionRecordStoped += HandleActionRecordStoped;
		ISN_ReplayKit.ActionRecordInterrupted += HandleActionRecordInterrupted;
		ISN_ReplayKit.ActionShareDialogFinished += HandleActionShareDialogFinished;

		//Initing game center manager
		#if UNITY_IOS || UNITY_TVOS
		GameCenterManager.Init();
		#endif
		
		ISN_LocalNotificationsController.OnLocalNotificationReceived += HandleOnLocalNotificationReceived;
		StorageManager.SetInt("SHOWN_NOTIFICATION_PERMISSION_POPUP", 1);
	}

	public static AppleManager GetInstance ()
	{
		return instance;
	}
	
	public void OnApplicationFocus ( bool hasFocus  )
	{
	}

	void HandleOnLocalNotificationReceived (ISN_LocalNotification notification )
	{
		TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Misc, "LocalNotification", "GameOpened");
	}

	public void ClearNotifications ()
	{
		Singleton<ISN_LocalNotificationsController>.Instance.CancelAllLocalNotifications();
	}


	///////////////////////////////////////////////////////////////////////
	/// MAIN AppleManager LOGIC
	///////////////////////////////////////////////////////////////////////

	private void Update () 
	{
		if(m_cbTimeOut != null && (Time.time - m_fStartTime) > 10.0f)
		{
			if(null != GameCenter_RTM.Instance)
			{
				GameCenter_RTM.Instance.FinishMatchmaking();
				CancelSearch();
			}
			m_cbTimeOut();
			m_cbTimeOut = null;
		}
		
		TimeSpan ts = DateTime.Now.Subtract(m_datLastFreeChest);
		if(ts > m_tsOneHour)
		{
			m_bLessThanOneHourRemaining = true;
		}
		else
		{
			m_bLessThanOneHourRemaining = false;
		}
		
		if(m_swNotifications.Elapsed.Minutes >= 2)
		{
			ScheduleAllNotifications();
			m_swNotifications.Reset();
			m_swNotifications.Start();
		}
	}

	public void SignIn (System.Action timeOutCb)
	{
		DebugManager.Print ("AppleManager::SignIn()");
		StartMatchMaking(timeOutCb);
	}

	public void StartMatchMaking (System.Action timeOutCb)
	{
		DebugManager.Print ("AppleManager::StartMatchMaking()");
		m_bMatchStarted = false;
		if(null != GameCenter_RTM.Instance)
		{
			GameCenter_RTM.Instance.FindMatchWithNativeUI(m_nMinimumPlayers, m_nMaximumPlayers, m_strInvitationMessage);
		}
		else
		{
			DebugManager.Print("GameCenter_RTM instance is NULL!");
		}
		m_cbTimeOut = timeOutCb;

		m_fStartTime = Time.time;
	}

	void GameCenter_RTM_ActionDiconnectedPlayerReinvited (GK_Player obj)
	{
		DebugManager.Print("MULTIPLAYER: Attempt reinvite!");
	}

	public void CancelSearch ()
	{
		DebugManager.Print ("AppleManager::CancelSearch()");
		GameCenter_RTM.Instance.CancelMatchSearch();
	}

	public bool IsAuthenticated()
	{
		DebugManager.Print ("AppleManager::IsAuthenticated()");
		return GameCenterManager.IsPlayerAuthenticated;
	}

	public void Disconnect ()
	{
		DebugManager.Print ("AppleManager::Disconnect()");
		DebugManager.GetInstance().PrintMessage("DISCONNECTED");
		if(null != GameCenter_RTM.Instance)
		{
			GameCenter_RTM.Instance.Disconnect();
		}
	}

	private void OnAuthFinished(SA.Common.Models.Result res) 
	{
	}
	
	private void ActionDataSendError(SA.Common.Models.Error error)
	{
		DebugManager.Print("MULTIPLAYER: Error on message send " + error);
		DebugManager.GetInstance().PrintMessage("MULTIPLAYER: Error on message send " + error);
	}

	public void ShowLeaderboards () 
	{
		GameCenterManager.ShowLeaderboards();
	}
	
	public void SubmitScore (long score, string leaderboardId)
	{
		GameCenterManager.ReportScore(score, leaderboardId);
	}
	
	public List<LeaderboardData> GetLeaderboardData ()
	{
		return m_arrLeaderboardData;
	}
	
	private void OnScoreSubmitted(GK_LeaderboardResult result) 
	{
		if(result.IsSucceeded)
		{
			GK_Score score = result.Leaderboard.GetCurrentPlayerScore (GK_TimeSpan.ALL_TIME, GK_CollectionType.FRIENDS);
		}
	}
	
	private void OnLeadrboardInfoLoaded(GK_LeaderboardResult result) 
	{
		GameCenterManager.OnLeadrboardInfoLoaded -= OnLeadrboardInfoLoaded;
		if(result.IsSucceeded)
		{
			GK_Score score = result.Leaderboard.GetCurrentPlayerScore (GK_TimeSpan.ALL_TIME, GK_CollectionType.FRIENDS);
			IOSNativePopUpManager.showMessage(
				"Leaderboard " + score.LeaderboardId, 
				"Score: " + score.LongScore + "\nRank:" + score.Rank
				);
			
			Debug.Log("double score representation: " + score.DecimalFloat_2);
			Debug.Log("long score representation: " + score.LongScore);
		}
	}
	
	
	
	private void OnScoresListLoaded(GK_LeaderboardResult res) 
	{
	}
	
	public string GetPlayerAlias()
	{
		try
		{
			return GameCenterManager.Player.Alias;
		}
		catch
		{
			return "Guest" + UnityEngine.Random.Range(10000, 20000);
		}
	}
	
	public void LoadAchievementData()
	{
		GameCenterManager.LoadAchievements();
	}
	
	public void ShowAchievements()
	{
		GameCenterManager.ShowAchievements();
	}
	
	public void SubmitAchievement(string achievementId, float progress, bool isCompleteNotification = false)
	{
		GameCenterManager.SubmitAchievement(progress, achievementId, isCompleteNotification);
	}
	
	public void ResetAchievements()
	{
		GameCenterManager.ResetAchievements();
	}
	
	public float GetProgress(string achievementId)
	{
		return GameCenterManager.GetAchievement(achievementId).Progress;
	}
	
	public void SendGKNotification(string title, string message)
	{
		GameCenterManager.ShowGmaeKitNotification(title, message);
	}
	
	public List<AchievementDataOld> GetAchievementData ()
	{
		return m_arrAchievementData;
	}
	
	public void ScheduleNotification(System.DateTime time, string content, bool useSound = false)
	{
		ISN_LocalNotificationsController.OnNotificationScheduleResult += OnNotificationScheduleResult;

		ISN_LocalNotification notification = new ISN_LocalNotification(time, content, useSound);
		
		//adding custom parameters to notification
		notification.SetData("some_test_data");
		notification.Schedule();
	}
	
	
	private void OnAchievementsLoaded(SA.Common.Models.Result result) 
	{
		if(result.IsSucceeded)
		{
			Debug.Log("Achievemnts was loaded from IOS Game Center");
			
			m_arrAchievementData.Clear();
			foreach(GK_AchievementTemplate achievement in GameCenterManager.Achievements)
			{
				AchievementDataOld data = new AchievementDataOld ();
				data.Id = achievement.Id;
				data.Title = achievement.Title;
				data.AchProgress = string.Empty + achievement.Progress;
				m_arrAchievementData.Add(data);
				Debug.Log(achievement.Id + ":  " + achievement.Progress);
			}
		}
	}
	
	Action m_cbPurchase = null;
	public void PurchaseItem(string productId, Action callback)
	{
		m_cbPurchase = callback;
		PaymentManager.Instance.BuyProduct(productId);
	}
	
	public void RestorePurchases(Action callback)
	{
		m_cbPurchase = callback;
		PaymentManager.Instance.RestorePurchases();
	}
	
	public string GetLocalizedPrice(string productId)
	{
		string str = "none";
		foreach(Product product in PaymentManager.Instance.Products)
		{
			if(product.Id == productId)
			{
				str = product.LocalizedPrice;
			}
		}
		if(str == "none")
		{
			return "No such product available";
		}
		return str;
	}
	
	private void UnlockProduct(string productId, bool firstPurchase)
	{
		switch(productId)
		{
		case GOLDEN_HAT_ID:
			if(m_cbPurchase != null)
			{
				m_cbPurchase();
				m_cbPurchase = null;
				if(firstPurchase)
				{
					TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Purchase, "GoldenHat", "PurchaseComplete");
				}
				else
				{
					TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Purchase, "GoldenHat", "RestoreComplete");
				}
			}
			break;
		}
		PaymentManager.Instance.FinishTransaction (productId);
	}
	
	
	private void OnRestoreComplete(RestoreResult res) 
	{ 
		if(res.IsSucceeded) 
		{
			IOSNativePopUpManager.showMessage("Success", "Restore Completed");
			m_cbPurchase = null;
		} 
		else 
		{
			IOSNativePopUpManager.showMessage("Restore failed.", "Please try again");
		}
	}
	
	private void OnTransactionComplete(PurchaseResult result) 
	{
		ISN_Logger.Log("OnTransactionComplete: " + result.ProductIdentifier);
		ISN_Logger.Log("OnTransactionComplete: state: " + result.State);

		switch(result.State) 
		{
			
		case PurchaseState.Purchased:
			UnlockProduct(result.ProductIdentifier, true);
			break;
			
		case PurchaseState.Restored:
			UnlockProduct(result.ProductIdentifier, false);
			break;
			
		case PurchaseState.Deferred:
			break;
			
		case PurchaseState.Failed:
			ISN_Logger.Log("Transaction failed with error, code: " + result.Error.Code);
			ISN_Logger.Log("Transaction failed with error, description: " + result.Error.Message);
			break;
		}
		
		
		if(result.State == PurchaseState.Failed) 
		{
			IOSNativePopUpManager.showMessage("Transaction Failed", "Please try again.");
		}
	}
	static void HandleOnVerificationComplete(VerificationResponse response) {
		IOSNativePopUpManager.showMessage("Verification", "Transaction verification status: " + response.Status.ToString());
		ISN_Logger.Log("ORIGINAL JSON: " + response.OriginalJSON);
	}

	static void OnStoreKitInitComplete (Result result) 
	{
		if(result.IsSucceeded) 
		{
			int avaliableProductsCount = 0;
			foreach(Product p in PaymentManager.Instance.Products)
			{
				if(p.IsAvailable)
					avaliableProductsCount++;
			}
			UnityEngine.Debug.LogWarning("Connected to StoreKit - SUCCESS");
		}
	}

	bool m_bRecording = false;
	public bool IsRecording ()
	{
		return m_bRecording;
	}
	
	void HandleActionRecordInterrupted (SA.Common.Models.Error error)
	{
		m_bRecording = false;
	}
	
	
	void HandleActionRecordStoped (Result res)
	{
		if(res.IsSucceeded)
		{
			m_bRecording = false;
			Singleton<ISN_ReplayKit>.Instance.ShowVideoShareDialog();
		}
		else
		{
			IOSNativePopUpManager.showMessage("Fail", "Error: " + res.Error.Message);
		}
	}
	
	void HandleActionShareDialogFinished (ReplayKitVideoShareResult res)
	{
		
	}
	
	void HandleActionRecordStarted (Result res)
	{
		m_bRecording = true;
	}
	
	void OnNotificationScheduleResult(SA.Common.Models.Result res)
	{
		ISN_LocalNotificationsController.OnNotificationScheduleResult -= OnNotificationScheduleResult;
		if(res.IsSucceeded)
		{
			Debug.Log("Notification Schedule :: Success");
		}
		else
		{
			Debug.Log("Notification Schedule :: Failed");
		}
	}
	
	public void ScheduleAllNotificationsWithDelay(int seconds)
	{
		Invoke("ScheduleAllNotifications", seconds);
	}
	
	public void ScheduleAllNotifications()
	{
		if(StorageManager.GetInt(MainLogic.FIRST_TIME_PLAYING_TAG) == 0 || StorageManager.GetInt("SHOWN_NOTIFICATION_PERMISSION_POPUP") == 0)
		{
			return;
		}
		//Making sure old notifications no longer exist
		ClearNotifications();

		Debug.Log("Scheduling Notification : D1");
		ScheduleNotification(System.DateTime.Now.AddDays(1.0), "3,2,1...GOLF! How many matches can you win?");

		Debug.Log("Scheduling Notification : D3");
		ScheduleNotification(System.DateTime.Now.AddDays(3.0), "Remember, you can bring your friends and Battle with them too!");

		Debug.Log("Scheduling Notification : D7");
		ScheduleNotification(System.DateTime.Now.AddDays(7.0), "There are new rewards wating for you! Come and play to unlock them!");

		Debug.Log("Scheduling Notification : D14");
		ScheduleNotification(System.DateTime.Now.AddDays(14.0), "We haven’t seen you in a while. Come back and play with us!");

		if(! QuestManager.GetInstance().QuestsCompleted())
		{
			Debug.Log("Scheduling Notification : 2 hours before quests reset");
			ScheduleNotification(System.DateTime.Today.AddDays(System.DateTime.Now.Hour < 22 ? 0 : 1).AddHours(22),
			                     "Don't forget to finish your daily quests to earn coins! You only have 2 hours before they reset!");
		}

		if(QuestManager.GetInstance().QuestsCompleted() && !QuestManager.GetInstance().DoneToday())
		{
			Debug.Log("Scheduling Notification : Uncollected Quest Rewards");
			ScheduleNotification(System.DateTime.Now.AddHours(1.0), "You have uncollected coins. Don't forget to pick them up.");
		}

		if(CoinsManager.GetInstance().GetCoinAmmount() >= 100 && !HatManager.GetInstance().AllHatsUnlocked())
		{
			Debug.Log("Scheduling Notification : Enough Coins to buy Hat");
			ScheduleNotification(System.DateTime.Now.AddMinutes(10f), "Oops! You forgot to unlock a hat!");
		}
	}
}
