using UnityEngine;

/// <summary>
/// Game-wide constants (statics) and the shared assets and colours set on the scene object
/// (instance, through GetInstance()). Lives in the first scene and persists.
/// </summary>
public class ConstantManager : MonoBehaviour
{
    // Singleton Instance.
    private static ConstantManager instance;

    #region STATICS

    // Smallest touch movement, in pixels, that counts as a swipe (BaseScreen.GetSwipeSensitivity).
    public static float EPS = 0.01f;

    // Delay before an overlay shows, in tenths of a second (ScreenManager divides it by 10).
    public static float OVERLAY_DELAY = 5f;

    // Bottom margin of the screen, as a fraction of its height.
    public static float SCREEN_BOTTOM_MARGIN = 0.1f;

    // Offset, in pixels, of the dark copy under a shadowed label (GuiManager.ShadowLabel).
    public static Vector3 SHADOW_OFFSET = new Vector3(3f, 3f, 0f);

    // Scale of SHADOW_OFFSET for the small shadows (GuiManager.ShadowType.Tiny).
    public static float SHADOW_SCALE = 0.5f;

    // Coins for watching a video ad.
    public static int VIDEO_AD_REWARD = 50;

    // Coins in each coin pack, from the smallest up.
    public static int[] COIN_REWARD = new int[] { 500, 1200, 2500, 6500 };

    // Subtitle colours of the two speakers in movies and cutscenes.
    public static Color BILLY_COLOR = new Color(0.35f, 0.7f, 1f, 1f);
    public static Color AMBER_COLOR = new Color(1f, 0.75f, 0f, 1f);

    // Foreground (text) colours, and background colours.
    public static Color[] COLORS = new Color[] { Color.white, new Color(1f, 0.75f, 0f, 1f), new Color(0.35f, 0.7f, 1f, 1f) };
    public static Color[] BK_COLORS = new Color[] { new Color(0f, 0.012f, 0.161f, 1f), Color.black };

    // The scene the intro hands over to; "InfiniteLevel" would send the player to the tutorial.
    public static string IntroScene = "MainScreen";

    // Scale of the immediate-mode GUI.
    public static float GUI_SCALE = 1f;

    #endregion

    #region SCENE_VALUES

    // Font of the score labels.
    public Font Font;

    // Sprite of the aiming line.
    public Sprite DottedLine;

    // Score colours of the winning and losing side.
    public Color ScoreGreen = new Color(0.3f, 0.85f, 0.3f, 1f);
    public Color ScoreRed = new Color(0.9f, 0.25f, 0.2f, 1f);

    // Colour of completed quests and of the unlocked hats counter.
    public Color QuestsGreen = new Color(0.45f, 0.85f, 0.25f, 1f);

    #endregion

    public static ConstantManager GetInstance()
    {
        return instance;
    }

    public void Awake()
    {
        DebugManager.Print("ConstantManager::Awake()");

        if (instance != null)
        {
            DestroyImmediate(this);
            return;
        }

        instance = this;

        DontDestroyOnLoad(this);
    }
}
