/*
 * Shows the selected player's model and lifetime statistics over a night background, with a home
 * button that sends back. Awake fades in with a Dimmer, stands the selected model on Platform
 * turned 180 degrees with the selected hat, and writes each TrackingManager statistic into its
 * Text field. AnimateOut fades out with a new Dimmer before calling its callback, and OnDestroy
 * frees the home texture.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatsScreen : BaseScreen 
{
    public SpriteRenderer Background;
    public GameObject     Platform;

    public Text StatGamesPlayed;
    public Text StatGamesWon;
    public Text StatGamesWonConsecutive;
    public Text StatGamesLost;
    public Text StatPerfectGames;
    public Text StatPerfectShots;
    public Text StatOpponentHits;
    public Text StatTotalTimesScored;

    public GUIStyle StlHome;

    private Rect            m_recHome;
    private Texture2D       m_texHome;
    private PlayerModel     m_objPlayerModel;

#region Awake & Start

    public override void Awake()
    {
        base.Awake();

        var dimmer = gameObject.AddComponent<Dimmer>();
        dimmer.Init(true, true, true);

        SpriteManager.GetInstance().LoadSprite("background_night", () =>
        {
            Background.sprite = SpriteManager.GetInstance().GetSprite("background_night");
        });

        var unit = ScreenManager.ScreenUnit;

        m_recHome  = new Rect(Screen.width - unit*0.6f, unit*0.1f, unit*0.4f, unit*0.4f);
        m_texHome  = new Texture2D(1, 1);

        m_objPlayerModel = PlayerManager.GetInstance().GetSelectedPlayerModel();
        // The model is moved onto Platform and turned 180 degrees about y.
        m_objPlayerModel.transform.position = Platform.transform.position;
        m_objPlayerModel.transform.rotation = Quaternion.Euler(0, 180, 0);
        m_objPlayerModel.SetHat(HatManager.GetInstance().GetSelectedHat());

        // Concatenating with string.Empty turns each statistic into its text form.
        StatGamesPlayed.text          = string.Empty + TrackingManager.GetInstance().GetStatistic(TrackingManager.STAT_BATTLES_PLAYED);
        StatGamesWon.text             = string.Empty + TrackingManager.GetInstance().GetStatistic(TrackingManager.STAT_BATTLES_WON);
        StatGamesWonConsecutive.text  = string.Empty + TrackingManager.GetInstance().GetStatistic(TrackingManager.STAT_BATTLES_WON_CONSECUTIVE);
        StatGamesLost.text            = string.Empty + TrackingManager.GetInstance().GetStatistic(TrackingManager.STAT_BATTLES_LOST);
        StatPerfectGames.text         = string.Empty + TrackingManager.GetInstance().GetStatistic(TrackingManager.STAT_PERFECT_GAME);
        StatPerfectShots.text         = string.Empty + TrackingManager.GetInstance().GetStatistic(TrackingManager.STAT_PERFECT_SHOTS);
        StatOpponentHits.text         = string.Empty + TrackingManager.GetInstance().GetStatistic(TrackingManager.STAT_HIT_OPPONENT);
        StatTotalTimesScored.text     = string.Empty + TrackingManager.GetInstance().GetStatistic(TrackingManager.STAT_TOTAL_SCORES);
	}

    public override void AnimateOut(ButtonCallback cbAnimateOut)
    {
        // A new Dimmer is added for the fade-out rather than reusing the one from Awake.
        var dimmer = gameObject.AddComponent<Dimmer>();
        dimmer.Init(false, true, true);
        dimmer.Callback = () => cbAnimateOut.Invoke();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Frees the 1x1 texture created at runtime in Awake along with the screen.
        Destroy(m_texHome);
    }

#endregion

    private void OnGUI()
    {
        if (GUI.Button(m_recHome, m_texHome, StlHome))
        {
            SoundManager.GetInstance().PlaySound("snd_buttonclick", false, 0.4f);
            NavManager.GetInstance().SendEvent("back");
        }
    }
}
