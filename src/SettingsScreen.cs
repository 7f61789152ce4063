/*
 * Settings screen with music, sound, restore-purchase and home buttons. Awake reads the saved mute
 * flags, applies them to SoundManager and shows matching sprites. Each sprite button plays a click
 * and shrinks to 0.9 scale on press, then restores its scale and acts on release. The toggles flip
 * the local flag, the SoundManager state and the sprite together, so all three stay in step.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsScreen : BaseScreen
{
	public ClickableSprite RestorePurchasesButton;

    #region Buttons

    public ClickableSprite MusicButton;
    public ClickableSprite SoundButton;
    public SpriteRenderer Background;

    public SpriteRenderer MusicRenderer;
    public SpriteRenderer SoundRenderer;

    public Sprite MusicOn;
    public Sprite MusicOff;
    public Sprite SoundOn;
    public Sprite SoundOff;

    public Texture2D TexSoundOff;
    public Texture2D TexSoundOn;
    public Texture2D TexMusicOff;
    public Texture2D TexMusicOn;
	
	public Texture2D TexRestore;

    #endregion

    public GUIStyle StlHome;

    private Sprite m_sprMusic;
    private Sprite m_sprSound;
    private Rect   m_recHome;
    private Texture2D m_texHome;
    private bool m_isSoundMuted;
    private bool m_isMusicMuted;
    private SoundManager m_soundManager;

#region Awake & Start

    public override void Awake()
    {
		base.Awake();

        m_soundManager = SoundManager.GetInstance();

        var dimmer = gameObject.AddComponent<Dimmer>();
        dimmer.Init(true, true, true);

        var unit = ScreenManager.ScreenUnit;

        m_recHome  = new Rect(Screen.width - unit*0.6f, unit*0.1f, unit*0.4f, unit*0.4f);
        // A blank 1x1 texture serves as the home button image, and StlHome supplies its look.
        m_texHome  = new Texture2D(1, 1);

        // A stored value above zero counts as muted, and a missing key reads as 0, which means
        // unmuted.
        m_isSoundMuted = StorageManager.GetInt("SOUNDS_MUTED_TAG", 0) > 0;
        m_soundManager.SetSoundsMuted(m_isSoundMuted);
        m_sprSound = m_isSoundMuted ? SoundOff : SoundOn;

        m_isMusicMuted = StorageManager.GetInt("MUSIC_MUTED_TAG", 0) > 0;
        m_soundManager.SetMusicMuted(m_isMusicMuted);
        m_sprMusic = m_isMusicMuted ? MusicOff : MusicOn;

        ApplyCorrectSprites();

        // The night background is assigned only once SpriteManager's load callback fires.
        SpriteManager.GetInstance().LoadSprite("background_night", () =>
        {
            Background.sprite = SpriteManager.GetInstance().GetSprite("background_night");
        });

		// Scale and click give press feedback, and the toggle runs on release, not on press.
		MusicButton.OnClick += id => {
			SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f);
			MusicButton.gameObject.transform.localScale = Vector3.one * 0.9f;
		};

		MusicButton.OnRelease += id => {
			MusicButton.gameObject.transform.localScale = Vector3.one;
			ToggleMusic();
		};

		SoundButton.OnClick += id => {
			SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f);
			SoundButton.gameObject.transform.localScale = Vector3.one * 0.9f;
		};

		SoundButton.OnRelease += id => {
			SoundButton.gameObject.transform.localScale = Vector3.one;
			ToggleSound();
		};

		RestorePurchasesButton.OnClick += id => {
			SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f);
			RestorePurchasesButton.gameObject.transform.localScale = Vector3.one * 0.9f;
		};

		RestorePurchasesButton.OnRelease += id => {
			RestorePurchasesButton.gameObject.transform.localScale = Vector3.one;
			RestorePurchases();
		};
	}

    public override void AnimateOut(ButtonCallback cbAnimateOut)
    {
        var dimmer = gameObject.AddComponent<Dimmer>();
        dimmer.Init(false, true, true);
        dimmer.Callback = () => cbAnimateOut.Invoke();
    }

#endregion

    private void OnGUI()
    {
        // Plays a click and sends back to the navigation manager.
        if (GUI.Button(m_recHome, m_texHome, StlHome))
        {
            SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f);
            NavManager.GetInstance().SendEvent("back");
        }
    }

#region Button Callbacks

    private void ToggleSound()
    {
        if (m_isSoundMuted)
        {
            m_sprSound = SoundOn;
        }
        else
        {
            m_sprSound = SoundOff;
        }
        // SoundManager receives the new state before the flag flips, so m_isSoundMuted still holds
        // the old value on this line.
        m_soundManager.SetSoundsMuted(!m_isSoundMuted);
        m_isSoundMuted = !m_isSoundMuted;
        ApplyCorrectSprites();
    }

    private void ToggleMusic()
    {
        if (m_isMusicMuted)
        {
            m_sprMusic = MusicOn;
        }
        else
        {
            m_sprMusic = MusicOff;
        }
        m_soundManager.SetMusicMuted(!m_isMusicMuted);
        m_isMusicMuted = !m_isMusicMuted;
        // After either toggle direction, the main theme starts if SoundManager reports that no
        // music is playing.
        if (!m_soundManager.IsMusicPlaying())
        {
            SoundManager.GetInstance().PlayMusic("music_MainTheme");
        }
        ApplyCorrectSprites();
    }

	private void RestorePurchases()
	{
		// The golden hat is unlocked in the callback passed to AppleManager's restore.
		AppleManager.GetInstance().RestorePurchases(() => {
            HatManager.GetInstance().UnlockGoldenHat();
        });
	}

#endregion

#region Misc

    private void ApplyCorrectSprites()
    {
        SoundRenderer.sprite = m_sprSound;
        MusicRenderer.sprite = m_sprMusic;
    }

#endregion
}
