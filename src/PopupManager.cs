using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PopupManager : MonoBehaviour
{
	// Singleton Instance.
	private static PopupManager instance;

	// Types of popups.
	public enum PopupType
	{
		Default = 0,
		Special1 = 1,
		Special2 = 2
	}

	// Popup prefabs, indexed by PopupType.
	public GameObject[] PopupObject;

	// Which popup is currently being displayed?
	private Popup m_currentPopup;

	// Queue of popups waiting to be displayed.
	private Queue<Popup> m_arrPopupQueue = new Queue<Popup>();

	// Animation durations of popup fadein/fadeout.
	private float m_fDuration = 10.0f;

	// Is the popup showing inside the scene?
	private bool m_bIsShowing;

	// Is the popup fading in?
	private bool m_bIsAppearing;

	// Is the popup fading out?
	private bool m_bIsHiding;

	// Used to time the fading.
	private float m_fTimer;

	public static PopupManager GetInstance()
	{
		return instance;
	}

	public void Awake()
	{
		DebugManager.Print("PopupManager::Awake()");

		if (instance != null)
		{
			DestroyImmediate(this);
			return;
		}

		instance = this;

		DontDestroyOnLoad(this);
	}

	// Use this for initialization
	public void Start()
	{
        DebugManager.Print("PopupManager::Start()");
	}

	// Update is called once per frame
	public void Update()
	{
		// No popup is on display, show the next queued one.
		if (null == m_currentPopup)
		{
			if (m_arrPopupQueue.Count > 0)
			{
				m_currentPopup = m_arrPopupQueue.Dequeue();
                m_currentPopup.gameObject.transform.localScale = Vector3.one * Popup.MIN_SIZE;
                m_currentPopup.gameObject.SetActive(true);
				m_bIsAppearing = true;
				m_bIsHiding = false;
				m_bIsShowing = true;
			}
		}

		if (m_bIsAppearing && m_fTimer < m_fDuration)
		{
			m_fTimer += Time.smoothDeltaTime * 60f;
			m_bIsAppearing = m_fTimer < m_fDuration;
		}
		else if (m_bIsHiding && m_fTimer > 0f)
		{
			m_fTimer -= Time.smoothDeltaTime * 60f;
			m_bIsHiding = m_fTimer > 0f;

			if (!m_bIsHiding)
			{
				// Hide it, then destroy it.
				m_currentPopup.gameObject.SetActive(false);
				Destroy(m_currentPopup.gameObject);

				m_currentPopup = null;
				m_bIsAppearing = false;
				m_bIsHiding = false;
				m_bIsShowing = false;
			}
		}

        m_fTimer = Mathf.Clamp(m_fTimer, 0, m_fDuration);

        if (null != m_currentPopup)
        {
            float scale = Mathf.Clamp(
                AnimationManager.Tween(m_fTimer, Popup.MIN_SIZE, Popup.MAX_SIZE - Popup.MIN_SIZE, m_fDuration, AnimationManager.AnimationType.EaseIO), 
                Popup.MIN_SIZE, 
                Popup.MAX_SIZE);

			Color dimmerColor = m_currentPopup.PopupDimmer.color;
			
            m_currentPopup.PopupShadow.transform.localScale = Vector3.one * scale;
            m_currentPopup.PopupDimmer.color = new Color(dimmerColor.r, dimmerColor.g, dimmerColor.b, scale * 0.7f);
        }
    }

	//Allows objects outside to create new popup objects.
	public Popup CreatePopup(PopupType index = PopupType.Default)
	{
		DebugManager.Print("PopupManager::CreatePopup()");

        GameObject newPopup = Instantiate(PopupObject[(int)index]);
        newPopup.SetActive(false);
        newPopup.transform.SetParent(transform);

        if (index == PopupType.Special2)
        {
            RatePopup ratePopup = newPopup.GetComponent<RatePopup>();

            ratePopup.Later.onClick.AddListener(() =>
            {
                Hide();
            });

            ratePopup.Rate.onClick.AddListener(() =>
            {
                StorageManager.SetInt("RATE_POPUP_NEVER_SHOW_AGAIN", 1);
                Application.OpenURL("itms-apps://itunes.apple.com/app/idYOUR_APP_ID");

                Hide();
            });
        }

        
        Popup p = newPopup.GetComponent<Popup>();
		p.PopupCanvas.worldCamera = Camera.main;

        p.CloseCallback = p.CancelCallback = () =>
        {
            Hide();
        };

		return p;
	}

	/// <summary>
	/// Queues a popup for display.
	/// </summary>
	public void Show(Popup popup)
	{
        DebugManager.Print("PopupManager::Show() " + popup.PopupTextTitle.text);
        m_arrPopupQueue.Enqueue(popup);
	}

	/// <summary>
	/// Called by anything that wants to animate the Popup fading out.
	/// </summary>
	public void Hide()
	{
		DebugManager.Print("PopupManager::Hide()");

        m_bIsHiding = true;
	}

	/// <summary>
	/// Used to check if a popup is on display or already showing.
	/// </summary>
	public bool IsShowing()
	{
		return m_bIsShowing;
	}

	/// <summary>
	/// Test runthrough for popups.
	/// </summary>
	private void DebugPopups()
	{
		DebugManager.Print("PopupManager::DebugPopups()");

        Popup p = CreatePopup();
		p.SetTitle("New Pop");

        Show(p);
	}

	//AssertPopup
	public static void ShowAssert(string title, string message, string[] buttons)
	{
		DebugManager.Print("PopupManager::ShowAssert()", title, message, buttons.Length);
    }
}
