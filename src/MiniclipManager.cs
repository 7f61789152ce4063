/*
 * Runs a browser-side purchase flow. PurchaseItem gets a payment token from a backend for the
 * signed-in player, passes it to the hosting page's initiatePayment function and asks, in a popup,
 * whether payment is complete. Confirming starts GetTransactions, which calls the stored callback
 * only if the backend reports at least one transaction. Login and SetUserId pass sign-in between
 * the page and the player manager.
 */
using UnityEngine;
using System.Security.Cryptography;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using System;

public class MiniclipManager : MonoBehaviour {


	//===========================
	// Static Member Variables
	//===========================
	public static string GOLDEN_HAT_ID = "goldenhat";
	
	//===========================
	// Member Variables
	//===========================
	
	private static MiniclipManager instance;

	private Action m_onPurchaseResult;

	//===========================
	// Member Actions
	//===========================
	public static MiniclipManager GetInstance()
	{
		return instance;
	}

	//UNITY	FUNCTIONS
	private void Awake()
	{
		DebugManager.Print("MiniclipManager::Awake()");
		// A later instance leaves the singleton unchanged and is not destroyed.
		if(instance == null){ instance = this; }		
		else { return; }
	}

	public void Login ()
	{
		Application.ExternalCall("login");
	}

	public void PurchaseItem(string id, Action onPurchaseResult)
	{
		StartCoroutine(LoadToken());


		// This is stored after StartCoroutine but still before any response is handled, because
		// the coroutine pauses at its first yield.
		m_onPurchaseResult = onPurchaseResult;
	}

	IEnumerator<WWW> LoadToken()
	{
		Debug.LogWarning("MiniclipManager::LoadToken()");
		string url = "http://www.studio-backend.example/xsolla/payment_golf.php?action=get_xsolla_token&user_id=" + PlayFabManager.GetInstance().PlayerId + "&price=2.99";
		WWW request = new WWW(url);
		yield return request;

		Debug.Log(request.text);
		
		Application.ExternalCall("initiatePayment", request.text);


		Popup confirmationPopup = PopupManager.GetInstance().CreatePopup(PopupManager.PopupType.Default);
		confirmationPopup.SetTitle("Payment complete?");
		confirmationPopup.OKCallback = () =>
		{
			StartCoroutine(GetTransactions());
		};
		PopupManager.GetInstance().Show(confirmationPopup);

	}

	IEnumerator<WWW> GetTransactions()
	{
		Debug.LogWarning("MiniclipManager::GetTransactions()");
		string url = "http://www.studio-backend.example/xsolla/payment_golf.php?action=check_payment_complete&user_id=" + PlayFabManager.GetInstance().PlayerId;
		WWW request = new WWW(url);
		yield return request;
		
		Debug.Log(request.text);
		
		JSONNode node = JSON.Parse(request.text);
		JSONNode transactions = node["transactions"];
		// A missing or empty transactions array ends without calling the callback.
		if (transactions != null)
		{
			JSONArray arrTransactions = transactions.AsArray;
			if (arrTransactions != null && arrTransactions.Count > 0)
			{
				//PLAYER HAS PAID
				if (m_onPurchaseResult != null)
				{
					m_onPurchaseResult();
				}
			}
		}
	}

	public void SetUserId(string data)
	{
		Debug.Log("MiniclipManager::SetUserId " + data);
		PlayFabManager.GetInstance().Login(data);
	}
}
