using UnityEngine;
using UnityEngine.SceneManagement;

///<summary>
/// Handles all important data loading and then tells the game to change states when finished.
///</summary>
public class IntroScreen : BaseScreen
{
  public SpinningLoad Spinner;
  public SpriteRenderer SplashLogo;
  public float OrthographicSize = 9.5f;
  public Texture2D BlackScreen;
  public TextMesh LoadingText;
  private int m_nActionCounter = 0;
  private bool m_bSplashSet;
  private bool m_bCoinsRetrieved;
  private int m_nFadeCounter;

  ///<summary>
  /// Called when game object with script instantiated.
  ///</summary>
  public override void Awake()
  {
    DebugManager.Print("IntroScreen::Awake()");
    m_strName = "Intro";
    base.Awake();
  }

  ///<summary>
  /// Called at first frame of scene.
  ///</summary>
  public void Start()
  {
    DebugManager.Print("IntroScreen::Start()");

    if (string.IsNullOrEmpty(StorageManager.GetString("UNIQUE_ID")))
    {
      StorageManager.SetString("UNIQUE_ID", Util.GenerateUniqueId());
    }

    // Start loading things, and keep track of the progress
    m_nActionCounter++;
    SkinManager.GetInstance().Init(delegate ()
    {
      // The wallet needs the skin's starting coins: publish the user and collect its granted coins
      m_nActionCounter++;
      UserManager.PublishUser(this, AppleManager.GetInstance().GetPlayerAlias(), string.Empty);
      UserManager.RetrieveCoins(this, delegate
      {
        m_bCoinsRetrieved = true;
        OnActionComplete();
      });
      OnActionComplete();
    });
    PlayerIoManager.GetInstance().SignIn(delegate
    {
    });
  }

  public void Update()
  {
    if (SkinManager.GetInstance() != null && !m_bSplashSet)
    {
      if (SkinManager.HasTexture("splash"))
      {
        SplashLogo.sprite = SkinManager.GetTexture("splash").ToSprite();
        m_bSplashSet = true;
      }
    }
    
    if (!SkinManager.IsLoaded())
    {
      m_nFadeCounter = 1000;
    }
    else
    {
      m_nFadeCounter = Mathf.Clamp(m_nFadeCounter - 1, 0, int.MaxValue);

      if (LoadingText != null)
      {
        LoadingText.color = ConstantManager.COLORS[0];
      }
    }
  }

  public void OnGUI()
  {
    // Sets GUI color
    Color objGUIColor = Color.black;

    objGUIColor.a = m_nFadeCounter / 1000f;
    GUI.color = objGUIColor;

    // Render blackscreen texture for transitions
    if (BlackScreen != null)
    {
      GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), BlackScreen);
    }
  }

  ///<summary>
  /// Called when a loading action has finished.
  ///</summary>
  public void OnActionComplete()
  {
    DebugManager.Print("IntroScreen::OnActionComplete()");
    m_nActionCounter--;
    if (m_nActionCounter == 0)
    {
      SetMainVariables();
      MetaManager.GetInstance().Broadcast(MetaManager.MessageType.LoadingComplete);
      GoToGame();
    }
  }

  private void GoToGame()
  {
    SceneManager.UnloadSceneAsync("Intro");
    NavManager.GetInstance().SendEvent(ConstantManager.IntroScene == "InfiniteLevel" ? "to_tutorial" : "finished_load");
  }

  ///<summary>
  /// Sets variables that need to be set at the Main script.
  ///</summary>
  private void SetMainVariables()
  {
    DebugManager.Print("IntroScreen::SetMainVariables()");
    Wyvern objWyvern = Wyvern.GetInstance();
    objWyvern.Init(delegate ()
    {
      objWyvern.SetStatics(typeof(ConstantManager));
    });
  }

}
