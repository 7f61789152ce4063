/*
 * Keeps the catalog of purchase offers, keyed by SKU, and handles starting and completing them.
 * InitPurchaseOffers copies the static PURCHASE_OFFERS table into m_arrOffers. Start calls it only
 * when ConnectionManager reports no connection, and GetOffers returns a snapshot of that
 * dictionary. Skin variables decide whether the two social offers stay: RefreshVars runs on the
 * LoadingComplete message, removes them and sets a flag so later InitPurchaseOffers calls skip
 * them. InitPurchase starts an offer (connection check, endless mode, tracking), while
 * CompletePurchaseOffer grants coins for coin-pack and video offers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PurchaseManager : MonoBehaviour, ISingletonManager {
	/// <summary>
	/// Singleton reference set by the first Awake; GetInstance returns null before that.
	/// </summary>
	private static PurchaseManager instance = null;
	public const string ADCOLONY_APPID = "YOUR_ADCOLONY_APP_ID";
	public const string ADCOLONY_APPVER = "2.0";
	public const string ADCOLONY_ZONEID = "YOUR_ADCOLONY_ZONE_ID";
	public const string DEBUG_COINPACK = "scroller.debugpack";
	public const string WEB_COINPACK = "scroller.webpack";
	public const string SKU_FB_CONNECT = "scroller.fbconnect";
	public const string SKU_FB_INVITE = "scroller.fbinvite";
	public const string SKU_AD_ADCOLONY = "scroller.adcolony";

	// CONSTANTS.
	public static Dictionary<string,string> OFFER_SPRITES = new Dictionary<string, string> { 
		{ "scroller.coinpacka", "purchase/coin_few" }, 
		{ "scroller.coinpackb", "purchase/coin_some" }, 
		{ "scroller.coinpackc", "purchase/coin_more" },
		{ "scroller.coinpackd", "purchase/coin_overload" },
		{ DEBUG_COINPACK, "purchase/extras" },
		{ WEB_COINPACK, "purchase/extras" }
	};	
	/// <summary>
	/// Built in a static initializer, so ConstantManager.COIN_REWARD needs at least four entries
	/// for the coin packs, or type initialization fails.
	/// </summary>
	private static PurchaseOffer[] PURCHASE_OFFERS = new PurchaseOffer[] {
		new PurchaseOffer(PurchaseType.FACEBOOK_CONNECT, "TXT_PURCHASE_FBCOINS", SKU_FB_CONNECT, "Facebook Share", 3000,"TXT_FB_CONNECTCALLOUT"),
		new PurchaseOffer(PurchaseType.VIDEO_ADCOLONY, "TXT_PURCHASE_VIDEO", SKU_AD_ADCOLONY, "Watch Video",ConstantManager.VIDEO_AD_REWARD,ADCOLONY_ZONEID,"TXT_AD_WATCH"),
		new PurchaseOffer(PurchaseType.FACEBOOK_INVITE, "TXT_PURCHASE_FBINVITE", SKU_FB_INVITE, "Facebook Invite", 10,"TXT_FB_INVITECALLOUT"),
		new PurchaseOffer(PurchaseType.COIN_PURCHASE, "Beginner Pack", "scroller.coinpacka", "A small coin pack to keep you going.", ConstantManager.COIN_REWARD[0],"price"),
		new PurchaseOffer(PurchaseType.COIN_PURCHASE, "Standard Pack", "scroller.coinpackb", "More coins, more fun.", ConstantManager.COIN_REWARD[1],"price"),
		new PurchaseOffer(PurchaseType.COIN_PURCHASE, "Ultimate Pack", "scroller.coinpackc", "Play for ages with our Ultimate Pack!" ,  ConstantManager.COIN_REWARD[2],"price"),
		new PurchaseOffer(PurchaseType.COIN_PURCHASE, "Super Pack", "scroller.coinpackd", "Super Pack. The best of the best.", ConstantManager.COIN_REWARD[3],"price")
	};

	[SerializeField]
	public Texture2D s_texSmallCoin;

	[SerializeField]
	public Texture2D s_texMediumCoin;

	[SerializeField]
	public Texture2D s_texLargeCoin;

	/// <summary>
	/// Indexed by the integer value of CoinSize in GetCoinTexture: 0 small, 1 medium, 2 large, in
	/// the order Awake fills it.
	/// </summary>
	private Texture2D[] s_arrCoinTextures;

	/// <summary>
	/// Offers keyed by SKU; null until InitPurchaseOffers first runs, and GetOffers treats null as
	/// no offers.
	/// </summary>
	private Dictionary<string, PurchaseOffer> m_arrOffers;
	private bool m_bCustomOffersAdded = false;
	/// <summary>
	/// Cleared by RefreshVars when the skin does not enable social buttons; nothing here sets it
	/// back to true.
	/// </summary>
	private bool m_bAddSocialPurchase = true;

	public static PurchaseManager GetInstance() {
		return PurchaseManager.instance;
	}

	void Awake() {
		DebugManager.Print ("PurchaseManager::Awake()", instance);
		// The first instance becomes the singleton and a later one destroys this component, not
		// its GameObject; the texture array is built in both branches.
		if (instance == null) {			
			instance = this;			
		} else {
			GameObject.DestroyImmediate (this);
		}

		s_arrCoinTextures = new Texture2D[] {s_texSmallCoin, s_texMediumCoin, s_texLargeCoin};
	}

	void Start() {
		// With a connection the catalog stays null here until something calls InitPurchaseOffers,
		// and GetOffers returns an empty array meanwhile.
		if (!ConnectionManager.HasConnection()) {
			InitPurchaseOffers ();			
		}
	}

	public void InitPurchaseOffers() {
		DebugManager.Print ("PurchaseManager::InitPurchaseOffers()");
		// Reuses an existing dictionary, so repeated calls merge rather than rebuild; offers
		// already present under a SKU are kept, not replaced.
		if (m_arrOffers == null) {
			m_arrOffers = new Dictionary<string, PurchaseOffer> ();		
		}

		foreach (PurchaseOffer purchaseOffer in PURCHASE_OFFERS) {

			// Skips the social offers once RefreshVars has turned them off, so a later re-init
			// doesn't bring them back.
			if (!m_bAddSocialPurchase && 
				(purchaseOffer.PurchaseType == PurchaseType.FACEBOOK_CONNECT || 
					purchaseOffer.PurchaseType == PurchaseType.FACEBOOK_INVITE)		   
			) {		
				continue;
			}

			if (!m_arrOffers.ContainsKey (purchaseOffer.Sku)) {
				m_arrOffers.Add (purchaseOffer.Sku, purchaseOffer);
			}
		} 
	}

	public PurchaseOffer[] GetOffers() {
		if (m_arrOffers == null) {
			return new PurchaseOffer[]{};
		}

		DebugManager.Print ("PurchaseManager::GetOffers()", m_arrOffers.Count);
		// Copies the values into a new array, so callers can't change the dictionary through it.
		PurchaseOffer[] arrOffers = new PurchaseOffer[m_arrOffers.Values.Count];
		m_arrOffers.Values.CopyTo(arrOffers, 0);
		return arrOffers;
	}

	public void CompletePurchaseOffer(string sku) {
		DebugManager.Print ("PurchaseManager::CompletePurchaseOffer()", sku);
		// Unknown SKUs are ignored, and only coin-pack and video offers grant coins; e.g.
		// completing scroller.coinpackb adds ConstantManager.COIN_REWARD[1] before PublishCoins is
		// called.
		if (m_arrOffers.ContainsKey (sku)) {
			PurchaseOffer offer = m_arrOffers [sku];

			switch (offer.PurchaseType) {
			case PurchaseType.COIN_PURCHASE:
			case PurchaseType.VIDEO_ADCOLONY:
				DebugManager.Print ("PurchaseManager::TreatCoinPurchase()", offer);
				UserManager.AddCoins (offer.CoinReward);
				UserManager.PublishCoins (this);
				break;
			}
		}
	}

	public void InitPurchase(PurchaseOffer offer) {		
		DebugManager.Print ("PurchaseManager::Purchase()", offer);
		// call correct store.
		switch (offer.PurchaseType) {
		case PurchaseType.IAP_PURCHASE:
		case PurchaseType.COIN_PURCHASE:
			ConnectionManager.CheckConnectionWithPopup ();
			break;
		case PurchaseType.FACEBOOK_INVITE:
			break;
		case PurchaseType.FACEBOOK_CONNECT:
			break;
		case PurchaseType.VIDEO_ADCOLONY:
			break;
		case PurchaseType.ENDLESS:
			// Switching to InfiniteLevel is skipped while UserManager.NewGame is true.
			if (!UserManager.NewGame) {
				PlayEndless();
			}
			break;
		}

		TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Purchase, "Init",  offer.Sku);

	}

	private void PlayEndless() {
		DebugManager.Print ("PurchaseManager::PlayEndless()");
		ScreenManager.GetInstance ().Go ("InfiniteLevel");
	}

	public Texture2D GetCoinTexture(CoinSize size) {
		// Only values 0 to 2 fall inside the three-texture array.
		return s_arrCoinTextures [(int)size];
	}

	public void RefreshVars() {
		// A missing DRAW_SOCIAL_BUTTONS var counts as off; a present value must parse as a bool
		// such as "true" or "False", or bool.Parse throws.
		if (!SkinManager.HasVar ("DRAW_SOCIAL_BUTTONS") || 
			!bool.Parse (SkinManager.GetVar ("DRAW_SOCIAL_BUTTONS"))
		) {
			m_bAddSocialPurchase = false;

			// Removing an absent key does nothing, so this works whether or not the social offers
			// were ever added.
			if (m_arrOffers != null) {
				m_arrOffers.Remove (SKU_FB_CONNECT);
				m_arrOffers.Remove (SKU_FB_INVITE);
			}
		}
	}

	#region MANAGERMESSAGE-RECEIVER
	public void OnReceive(MetaManager.ManagerMessage message) {
		DebugManager.Print ("PurchaseManager::OnReceive()", message);
		// Other message types are ignored.
		if (message.MessageType == MetaManager.MessageType.LoadingComplete) {
			RefreshVars ();
		}
	}
	#endregion

}
