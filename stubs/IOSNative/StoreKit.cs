// Stand-in for the iOS Native plugin's StoreKit billing (SA.IOSNative.StoreKit). There is no App
// Store account on this machine, so the store answers unpaid: loading it lists no product for sale,
// buying ends Failed with an error, restoring completes and finds no purchase. Answers are given at
// once through the static events, on the caller's thread.
using System;
using System.Collections.Generic;
using SA.Common.Models;
using SA.Common.Pattern;
using UnityEngine;

namespace SA.IOSNative.StoreKit
{
	public class PaymentManager : Singleton<PaymentManager>
	{
		private const int ERROR_NOT_FOR_SALE = 1;

		private readonly List<string> m_productIds = new List<string>();

		public static event Action<VerificationResponse> OnVerificationComplete;
		public static event Action<Result> OnStoreKitInitComplete;
		public static event Action<PurchaseResult> OnTransactionComplete;
		public static event Action<RestoreResult> OnRestoreComplete;

		// The products the store sells; none here.
		public List<Product> Products { get; } = new List<Product>();

		public void AddProductId(string productId)
		{
			if (!m_productIds.Contains(productId)) { m_productIds.Add(productId); }
		}

		public void LoadStore(bool forceReload)
		{
			Debug.Log("StoreKit: store loaded; none of the " + m_productIds.Count + " product ids asked for is for sale here");
			if (OnStoreKitInitComplete != null) { OnStoreKitInitComplete(new Result()); }
		}

		public void BuyProduct(string productId)
		{
			Debug.Log("StoreKit: buying " + productId + " fails, it is not for sale here");
			PurchaseResult result = new PurchaseResult(productId, PurchaseState.Failed,
				new Error(ERROR_NOT_FOR_SALE, "Product " + productId + " is not for sale in this store"));
			if (OnTransactionComplete != null) { OnTransactionComplete(result); }
		}

		// Purchases made before would come back as Restored transactions; this account has none.
		public void RestorePurchases()
		{
			Debug.Log("StoreKit: restore finds no earlier purchase");
			if (OnRestoreComplete != null) { OnRestoreComplete(new RestoreResult()); }
		}

		public void FinishTransaction(string productId)
		{
			Debug.Log("StoreKit: no open transaction for " + productId);
		}
	}

	public class Product
	{
		public string Id { get; }
		public string LocalizedPrice { get; }
		public bool IsAvailable { get; }
	}

	public enum PurchaseState
	{
		Purchased,
		Restored,
		Deferred,
		Failed
	}

	public class PurchaseResult : Result
	{
		public PurchaseResult(string productIdentifier, PurchaseState state, Error error) : base(error)
		{
			ProductIdentifier = productIdentifier;
			State = state;
		}

		public string ProductIdentifier { get; }
		public PurchaseState State { get; }
	}

	public class RestoreResult : Result
	{
	}

	public class VerificationResponse
	{
		public int Status { get; }
		public string OriginalJSON { get; }
	}
}
