/*
 * Xunit tests of the framework's screens, overlays, minigames, cutscenes and character. Each test
 * boots with Engine.Boot, then opens a scene or drives the nav and overlays. The tests act by
 * sending keys, clicks and taps to Player and running frames for set numbers of seconds, then read
 * what was drawn from Player.Drawn and the nav state from NavManager. BootToLevel skips the intro
 * movie to reach the Playing state that most overlay, minigame, cutscene and character tests start
 * from. Asset writes a text file among the game's resources so that a test can load a movie or
 * cutscene of its own.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The framework's screens, overlays, minigames and player character, each in its scene.</summary>
public class FrameworkTests
{
    static void Open(string scene, float seconds = 1f)
    {
        // A loaded scene takes effect only as frames run, so Open always runs some afterwards; the
        // movie test gives it three seconds.
        SceneManager.LoadScene(scene);
        Player.Run(seconds);
    }

    static string State() { return NavManager.GetInstance().GetCurrentState().Id; }
    /// <summary>
    /// The text has to match exactly, including the trailing space that the movie's dialog lines
    /// keep.
    /// </summary>
    static bool Shown(string text) { return Player.Drawn.Any(d => d.Text == text); }

    /// <summary>Writes a text asset for one test beside the game's own.</summary>
    internal static void Asset(string path, string text)
    {
        // The file lands in the Resources folder beside the test binary and is never deleted, so
        // each test uses an asset name of its own.
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
    }

    #region MovieScreen
    [Fact]
    public void TheMoviePlaysItsFramesSkipsToTheNextAndEnds()
    {
        Engine.Boot();
        StorageManager.SetInt("INTRO_PLAYED", 1);
        Open("MovieScreen", 3f);
        Assert.True(Shown("One more round on the hill? "));
        Assert.NotNull(GameObject.Find("intro_1"));

        // Return skips to the next frame: intro_1 is gone and the next dialog line shows.
        Player.Key(KeyCode.Return);
        Player.Run(0.5f);
        Assert.Null(GameObject.Find("intro_1"));
        Assert.True(Shown("And so the duel began. "));

        // Six more seconds run the movie to its end, which loads MainScreen.
        Player.Run(6f);
        Assert.Equal("MainScreen", SceneManager.GetActiveScene().name);

        // A fresh boot has INTRO_PLAYED unset. Two clicks on the movie's only button skip it,
        // leave the nav in Intro and store INTRO_PLAYED as 1.
        Engine.Boot();
        Open("MovieScreen", 1f);
        ScreenItem skip = Player.Drawn.Single(d => d.Kind == "button");
        Player.Click(skip.Rect.center.x, skip.Rect.center.y);
        Player.Run(0.5f);
        Player.Click(skip.Rect.center.x, skip.Rect.center.y);
        Player.Run(0.5f);
        Assert.Equal("Intro", State());
        Assert.Equal(1, StorageManager.GetInt("INTRO_PLAYED"));
    }

    [Fact]
    public void TheMovieGoesBackToTheMapAndDoesNotStartOnAMalformedLine()
    {
        Engine.Boot();
        Open("MovieScreen");
        // Going back from the movie loads the map scene.
        ScreenManager.GetInstance().GoBack();
        Player.Run(2f);
        Assert.Equal("MapScreen", SceneManager.GetActiveScene().name);

        // The dialog line names the speaker NOBODY. The movie logs an error containing that name,
        // draws no label, and the nav stays in MainScreen.
        Asset("movies/Malformed", "*frame 60\r\n*texture\r\nintro_1 0 0 1\r\n#texture\r\n*dialog\r\n60 NOBODY Hello\r\n#dialog\r\n#frame\r\n");
        MovieScreen.CurrentMoviePath = "Malformed";
        Open("MovieScreen", 2f);
        // CurrentMoviePath is static, so it is set back to Intro for the tests that follow.
        MovieScreen.CurrentMoviePath = "Intro";
        Assert.Contains(Player.Errors, e => e.Contains("NOBODY"));
        Assert.DoesNotContain(Player.Drawn, d => d.Kind == "label");
        Assert.Equal("MainScreen", State());
    }

    [Fact]
    public void TheMovieReadsItsDecimalsUnderACommaLocale()
    {
        Engine.Boot();
        // The frame and texture lines write 0.5 with a point, and the test expects intro_1 at x
        // 0.5 even though de-DE uses a comma for decimals.
        Asset("movies/Decimal", "*frame 60 0.5 10\r\n*texture\r\nintro_1 0.5 0 1\r\n#texture\r\n*dialog\r\n60 BILLY Hello\r\n#dialog\r\n#frame\r\n");
        MovieScreen.CurrentMoviePath = "Decimal";
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        Open("MovieScreen", 0.5f);
        System.Globalization.CultureInfo.CurrentCulture = culture;
        MovieScreen.CurrentMoviePath = "Intro";
        Assert.Equal(0.5f, GameObject.Find("intro_1").transform.position.x);
    }
    #endregion

    /// <summary>The movie's first play takes the nav into the framework's first level; its root sends tutorial_started.</summary>
    static void BootToLevel()
    {
        Engine.Boot();
        Open("MovieScreen", 0.5f);
        // Two skip clicks, 0.3 s apart, and then two seconds of frames take the first play of the
        // movie into the level, where the nav must be in Playing.
        for (int i = 0; i < 2; i++)
        {
            ScreenItem skip = Player.Drawn.Single(d => d.Kind == "button");
            Player.Click(skip.Rect.center.x, skip.Rect.center.y);
            Player.Run(0.3f);
        }
        Player.Run(2f);
        Assert.Equal("Playing", State());
    }

    static T Overlay<T>() where T : BaseOverlay
    {
        // Overlays are looked up by their type's name, so T's class name must match the overlay's
        // registered name.
        return OverlayManager.GetInstance().GetOverlay(typeof(T).Name).GetComponent<T>();
    }

    static void Click(Func<ScreenItem, bool> which, float seconds = 0.2f, bool first = false)
    {
        // By default the last matching drawn item is clicked, and with first the earliest; the
        // click lands at its centre, and then frames run.
        ScreenItem item = first ? Player.Drawn.First(which) : Player.Drawn.Last(which);
        Player.Click(item.Rect.center.x, item.Rect.center.y);
        Player.Run(seconds);
    }

    #region Overlays
    [Fact]
    public void OverlaysShowTheirPanelsAndSendTheirEvents()
    {
        BootToLevel();
        OverlayManager overlays = OverlayManager.GetInstance();
        overlays.SetVisible(true, "GameplayOverlay");
        Player.Run(1f);
        Assert.True(Shown("Failure!"));
        overlays.SetVisible(true, "SettingsOverlay");
        Player.Run(1f);
        Assert.True(Shown("Settings"));
        // The first toggle on the settings panel mutes sound and stores 1 under MUTED_TAG.
        Click(d => d.Kind == "toggle", first: true);
        Assert.True(SoundManager.GetInstance().IsMuted());
        Assert.Equal(1, StorageManager.GetInt(SoundManager.MUTED_TAG));
        overlays.SetVisible(false);
        Player.Run(1f);

        overlays.SetVisible(true, "CreditsOverlay");
        Player.Run(1f);
        Assert.True(Shown("Credits"));
        Assert.True(Shown("- Art -"));
        // The last button drawn on the credits sends the nav to MainScreen.
        Click(d => d.Kind == "button");
        Assert.Equal("MainScreen", State());
    }

    [Fact]
    public void TheCreditsGiveWayToAPopupAndComeBackOnceItCloses()
    {
        BootToLevel();
        OverlayManager.GetInstance().SetVisible(true, "CreditsOverlay");
        Player.Run(1f);
        // A popup shown over the credits hides them; closing it with Close brings the credits
        // back.
        PopupManager.GetInstance().Show(PopupManager.GetInstance().CreatePopup());
        Player.Run(1f);
        Assert.False(Overlay<CreditsOverlay>().IsVisible());
        Assert.True(Player.Press("Close"));
        Player.Run(1f);
        Assert.True(Overlay<CreditsOverlay>().IsVisible());
        Assert.True(Shown("Credits"));
    }

    [Fact]
    public void APressedSkillFillsItsPieTimerAndTheCounterCountsUp()
    {
        BootToLevel();
        SkillOverlay overlay = Overlay<SkillOverlay>();
        // The pie is a fresh copy of the overlay's template, initialised and made fully opaque
        // before it is pressed.
        PieTimer pie = UnityEngine.Object.Instantiate(overlay.PieTemplate);
        pie.Init();
        pie.Alpha = 1;
        overlay.PressSkill(new SkillOverlay.SkillButton("skill") { Button = pie });
        OverlayManager.GetInstance().SetVisible(true, "SkillOverlay");
        DigitalCounter counter = overlay.gameObject.AddComponent<DigitalCounter>();
        counter.Init(new Vector2(10, 10), 0, 47, 1, DigitalCounter.Anchor.UpLeft);
        // Set to 25, the counter draws one texture per digit at y 10, named 2 and 5 in draw order.
        counter.SetValue(25);
        counter.Show(true);
        Player.Run(0.5f);
        Assert.True(pie.IsRunning());
        Player.Run(1.5f);
        // After two seconds in all, the pressed pie has run to 100 and its left disk's angle is
        // 540.
        Assert.Equal(100f, pie.Value);
        Assert.Equal(540f, pie.DiskLeft.angle);
        Assert.Equal(4, Player.Drawn.Count(d => d.Texture == "texture"));
        Assert.Equal(new[] { "2", "5" }, Player.Drawn.Where(d => d.Rect.y == 10).Select(d => d.Texture));
    }

    [Fact]
    public void TheSkillOverlayShowsBeforeAnyPressAndADiscreteSkillStepsToItsEnds()
    {
        BootToLevel();
        SkillOverlay overlay = Overlay<SkillOverlay>();
        OverlayManager.GetInstance().SetVisible(true, "SkillOverlay");
        Player.Run(0.5f);
        // Showing the overlay before any skill is pressed must log no error from
        // SkillOverlay.Update.
        Assert.DoesNotContain(Player.Errors, e => e.Contains("SkillOverlay.Update"));

        PieTimer pie = UnityEngine.Object.Instantiate(overlay.PieTemplate);
        pie.Init();
        pie.Type = PieTimer.TimerType.Discrete;
        pie.Value = 99;
        overlay.PressSkill(new SkillOverlay.SkillButton("skill") { Button = pie });
        // A discrete pie steps to its ends: from 99 the press reaches 100, and from 1 a single Dec
        // reaches 0.
        Assert.Equal(100f, pie.Value);
        pie.Value = 1;
        pie.Dec();
        Assert.Equal(0f, pie.Value);
    }

    /// <summary>Slides one rect through BaseOverlay's animation every frame, as an overlay with sliding panels would.</summary>
    class SlidingOverlay : BaseOverlay
    {
        public Persistent<Rect>[] Rects = { new Persistent<Rect>(new Rect(0, 100, 50, 50)) };
        /// <summary>
        /// The target of 200 is set each frame before the animation step. With a rest value of 100,
        /// the test sees y settle at 100 after AnimateIn and at 300 (100 + 200) after AnimateOut.
        /// </summary>
        public void Update() { m_fAnimationTarget = 200; UpdateAnimation(Rects, new[] { 100f }); }
    }

    [Fact]
    public void AnOverlaySlidesInAndOutAndCallsBackOnce()
    {
        Engine.Boot(0.1f);
        SlidingOverlay overlay = new GameObject("Sliding").AddComponent<SlidingOverlay>();
        overlay.AnimateIn();
        Player.Run(0.3f);
        // After 0.3 s the rect is mid-slide, strictly between its two ends.
        Assert.InRange(overlay.Rects[0].Value.y, 101f, 299f);
        Player.Run(0.4f);
        Assert.Equal(100f, overlay.Rects[0].Value.y);
        int calls = 0;
        overlay.AnimateOut(() => calls++);
        Player.Run(0.4f);
        Assert.Equal(300f, overlay.Rects[0].Value.y);
        // The callback passed to AnimateOut runs exactly once, and the overlay is hidden by then.
        Assert.Equal(1, calls);
        Assert.False(overlay.IsVisible());
    }
    #endregion

    #region Minigames
    static InteractionOverlay StartMinigame(string id)
    {
        BootToLevel();
        InteractionOverlay overlay = Overlay<InteractionOverlay>();
        // Adding a minigame interaction moves the nav to Interaction; clicking its last button
        // starts the game, and the overlay is returned for the test to use.
        overlay.AddInteraction(InteractionOverlay.InteractionType.Minigame, id);
        Player.Run(1f);
        Assert.Equal("Interaction", State());
        Click(d => d.Kind == "button");
        return overlay;
    }

    [Fact]
    public void ABookIsShownAndClosed()
    {
        BootToLevel();
        Overlay<InteractionOverlay>().AddInteraction(InteractionOverlay.InteractionType.Text, "chest");
        Player.Run(1f);
        Click(d => d.Kind == "button", 1f);
        Assert.True(Shown("The old chest"));
        // Of the book's buttons, the one drawn past half the screen height closes it and returns
        // the nav to Playing.
        Click(d => d.Kind == "button" && d.Rect.y > Screen.height / 2, 1f);
        Assert.Equal("Playing", State());
    }

    [Fact]
    public void TheBaseMinigameIsWonByATapAndLostByRunningOut()
    {
        StartMinigame("base");
        // A tap on the MINIGAME text wins the base game. Left alone for four seconds, the circuit
        // runs out; either way the nav returns to Playing.
        Click(d => d.Text != null && d.Text.Contains("MINIGAME"), 1f);
        Assert.Equal("Playing", State());

        StartMinigame("circuit");
        Player.Run(4f);
        Assert.Equal("Playing", State());
    }

    [Fact]
    public void TheCircuitIsWonByMovingEachSegmentToGreenWithTheArrowKeys()
    {
        StartMinigame("circuit");
        string[] kinds = { "Green", "Yellow", "Red", "Max" };
        // The segment buttons are grouped by x into columns, left to right.
        var columns = Player.Drawn.Where(d => d.Kind == "button" && kinds.Contains(d.Text)).GroupBy(d => d.Rect.x).OrderBy(g => g.Key);
        foreach (var column in columns)
        {
            // The presses needed are the distance from the Green entry's index, counted by y, to
            // index 1: index 0 takes one DownArrow and index 3 takes two UpArrows. RightArrow then
            // moves on to the next column.
            int green = column.OrderBy(d => d.Rect.y).ToList().FindIndex(d => d.Text == "Green");
            for (int i = green; i != 1; i += green < 1 ? 1 : -1)
                Player.Key(green < 1 ? KeyCode.DownArrow : KeyCode.UpArrow);
            Player.Key(KeyCode.RightArrow);
        }
        Player.Run(0.5f);
        Assert.True(Shown("UNLOCKED!"));
        Player.Run(1f);
        Assert.Equal("Playing", State());
    }

    [Fact]
    public void TheMazeIsWonByTheMouseOnItsPathAndLostAfterThreeAttempts()
    {
        StartMinigame("maze");
        Click(d => d.Texture == "mazeObject");
        // Dragging the maze object to the rightmost white tile wins; three drops on a black tile
        // use up the attempts and also return to Playing.
        Click(d => d.Texture == "mazeBackgroundWhite" && d.Rect.x == Player.Drawn.Where(w => w.Texture == "mazeBackgroundWhite").Max(w => w.Rect.x), 1f);
        Assert.Equal("Playing", State());

        StartMinigame("maze");
        for (int i = 0; i < 3; i++)
        {
            Click(d => d.Texture == "mazeObject");
            Click(d => d.Texture == "mazeBackgroundBlack", first: true);
        }
        Player.Run(1f);
        Assert.Equal("Playing", State());
    }

    [Fact]
    public void EveryMazeIsGeneratedWhateverDirectionsAreBlocked()
    {
        Engine.Boot();
        // on a thread of its own, so that a generation that never ends fails the test
        var generate = System.Threading.Tasks.Task.Run(() =>
        {
            for (int seed = 0; seed < 50; seed++)
            {
                // Seeds 0 to 49 fix Random, so every run generates the same 50 mazes; Init gets
                // null for both arguments.
                UnityEngine.Random.InitState(seed);
                MinigameManager.GetInstance().GetNew("maze").Init(null, null);
            }
        });
        Assert.True(generate.Wait(TimeSpan.FromSeconds(10)));
    }
    #endregion

    #region CutscenePlayer
    [Fact]
    public void TheLevelsCutsceneSlidesItsPortraitsInShowsItsItemAndUnpausesOnSkip()
    {
        BootToLevel();
        string asserts = "";
        // Every logged text is collected so the test can check that no "Event unpause not
        // contained" message was logged.
        Application.logMessageReceived += (text, trace, type) => asserts += text;
        CharacterManager.GetInstance().Get<PlayerCharacter>().ShowMessage();
        Player.Run(1f);
        Assert.True(CutscenePlayer.IsPlaying());
        Assert.True(Shown("Nice day for a round on the hill."));
        // The first portrait has slid in from the left edge and the second from the right.
        Assert.True(Player.Drawn.Single(d => d.Texture == "cutscene_billy_wonder").Rect.xMax > 0);
        // The button without a texture advances the dialogue; skip_button is the one that ends the
        // cutscene.
        Click(d => d.Kind == "button" && d.Texture == null, 1f);
        Assert.True(Shown("Mind the hole, it never stays put."));
        Assert.True(Player.Drawn.Single(d => d.Texture == "cutscene_suzy_shy").Rect.x < Screen.width);
        Click(d => d.Kind == "button" && d.Texture == null, 1f);
        Click(d => d.Kind == "button" && d.Texture == null, 1f);
        Assert.True(Shown("You found the key to the old chest."));
        Assert.Contains(Player.Drawn, d => d.Kind == "texture" && d.Texture == "key");

        Click(d => d.Texture == "skip_button");
        Assert.False(CutscenePlayer.IsPlaying());
        Assert.DoesNotContain(Player.Drawn, d => d.Texture == "skip_button");
        Assert.DoesNotContain("Event unpause not contained", asserts);
        Assert.Equal("Playing", State());
    }

    [Fact]
    public void ACutsceneWithABlankSpacedLinePlays()
    {
        BootToLevel();
        Asset("cutscenes/spaced", "[billy]Nice day for a round on the hill.\n \n[suzie]Mind the hole, it never stays put.\n");
        PlayerCharacter player = CharacterManager.GetInstance().Get<PlayerCharacter>();
        // m_strMessage names the cutscene asset to play; this one has a line holding only a space
        // between its two lines.
        player.m_strMessage = "spaced";
        player.ShowMessage();
        Player.Run(1f);
        Assert.True(Shown("Nice day for a round on the hill."));
    }
    #endregion

    #region Scene components
    /// <summary>Draws a GUI effect from its OnGUI, as the effect's owner would.</summary>
    class EffectOwner : MonoBehaviour
    {
        public GuiEffect Effect;
        public void OnGUI() { Effect.Draw(); }
    }

    [Fact]
    public void SceneComponentsFollowTheirValuesMoveAndPlayTheirFrames()
    {
        Engine.Boot();
        Open("Level", 0.5f);
        HealthBehaviour health = new GameObject("Goblin").AddComponent<HealthBehaviour>();
        health.MaxHealth = 100;
        health.Health = 25;
        GameObject bar = new GameObject("EnergyBar");
        // The bar stays inactive while EnergyMaxText is attached, so the Awake that Unity delays
        // on an inactive object runs with the text already set.
        bar.SetActive(false);
        EnergyBar energy = bar.AddComponent<EnergyBar>();
        energy.EnergyMaxText = new GameObject("EnergyMax", typeof(MeshRenderer)).AddComponent<TextMesh>();
        bar.SetActive(true);
        energy.SetValue(40);
        GameObject rod = new GameObject("Rod");
        rod.AddComponent<Projectile>().Direction = Vector3.right;
        // Player.Prefab makes Splash a prefab, so destroying the rod leaves a clone named
        // Splash(Clone).
        rod.GetComponent<Projectile>().DestroyEffect = Player.Prefab(new GameObject("Splash"));
        Light lamp = new GameObject("Lamp").AddComponent<Light>();
        lamp.intensity = 1;
        FlickeringLight flicker = lamp.gameObject.AddComponent<FlickeringLight>();
        flicker.PointLight = lamp;
        flicker.Flicker = 3;
        MoveUpBehaviour rising = new GameObject("Rising").AddComponent<MoveUpBehaviour>();
        rising.Speed = 0.1f;
        GuiEffect effect = new GameObject("Sparkle").AddComponent<GuiEffect>();
        effect.SpriteName = "sparkle";
        effect.Size = new Vector2(64, 64);
        effect.Looping = true;
        effect.Init();
        effect.gameObject.AddComponent<EffectOwner>().Effect = effect;
        Player.Run(0.25f);
        Assert.Equal(1.5f, rod.transform.position.x, 1);
        Player.Run(0.25f);

        ScreenItem[] bars = Player.Drawn.Where(d => d.Texture == "rect").ToArray();
        // With 25 of 100 health, the second bar rect is a quarter as wide as the first.
        Assert.Equal(bars[0].Rect.width * 0.25f, bars[1].Rect.width, 2);
        Assert.Equal(60f, bar.GetComponentsInChildren<SpriteRenderer>().Single(r => r.sortingOrder == 40).transform.localScale.x);
        Assert.NotNull(GameObject.Find("Splash(Clone)"));
        // A destroyed Unity object compares equal to null, which shows the rod was destroyed.
        Assert.True(rod == null);
        Assert.Equal(3f, rising.transform.position.y, 1);
        // The flicker has moved the light's intensity away from the 1 it started at.
        Assert.NotEqual(1f, lamp.intensity);
        string frame = Player.Drawn.Single(d => d.Texture != null && d.Texture.StartsWith("sparkle")).Texture;
        // The looping effect shows a different sparkle frame after one more frame.
        Player.Frame();
        Assert.NotEqual(frame, Player.Drawn.Single(d => d.Texture != null && d.Texture.StartsWith("sparkle")).Texture);
    }
    #endregion

    #region PlayerCharacter
    [Fact]
    public void TheCharacterWalksWhileTheJoystickIsTouched()
    {
        BootToLevel();
        Assert.NotNull(GameObject.Find("Player").GetComponent<SpriteRenderer>().sprite);
        ScreenItem pad = Player.Drawn.Single(d => d.Texture != null && d.Texture.StartsWith("button"));
        // A tap at 80% of the pad's width makes the character walk; 0.2 s after the tap, it is
        // idle again.
        Player.Tap(pad.Rect.x + pad.Rect.width * 0.8f, pad.Rect.center.y);
        Player.Run(0.05f);
        Assert.EndsWith("Walk", CmaManager.GetInstance().GetCurrentDebug());
        Player.Run(0.2f);
        Assert.EndsWith("Idle", CmaManager.GetInstance().GetCurrentDebug());
    }

    [Fact]
    public void TheCameraShakenWithoutATargetFollowsTheNextOne()
    {
        Engine.Boot();
        Open("Level", 0.5f);
        // With the player off and the target null, a shake must not stop the camera from reaching
        // a target set later.
        GameObject.Find("Player").SetActive(false);
        CameraControl camera = Camera.main.GetComponent<CameraControl>();
        camera.Target = null;
        camera.Shake();
        Player.Run(1.5f);
        camera.Target = new Vector3(3, 0, -10);
        Player.Run(1f);
        Assert.True(Vector3.Distance(new Vector3(3, 0, -10), camera.transform.position) < 0.01f);
    }

    [Fact]
    public void ASecondCloneOfTheCharacterIsRegisteredAndOutlivesTheFirst()
    {
        Engine.Boot();
        Open("Level", 0.5f);
        GameObject player = GameObject.Find("Player");
        PlayerCharacter first = UnityEngine.Object.Instantiate(player).GetComponent<PlayerCharacter>();
        PlayerCharacter second = UnityEngine.Object.Instantiate(player).GetComponent<PlayerCharacter>();
        // Both clones are named Player(Clone), and lookup by name returns the later one.
        Assert.Same(second, CharacterManager.GetInstance().Get<PlayerCharacter>("Player(Clone)"));
        UnityEngine.Object.Destroy(first.gameObject);
        // Destroy takes effect at the end of the frame, so one frame runs before checking that the
        // second clone is still registered.
        Player.Frame();
        Assert.Same(second, CharacterManager.GetInstance().Get<PlayerCharacter>("Player(Clone)"));
    }

    [Fact]
    public void TheLevelOpenedFromTheMenuPlaysPicksUpItsCoinAndTheCameraFollows()
    {
        Engine.Boot();
        Open("Level", 2f);
        Assert.Equal("Playing", State());
        Assert.Single(Player.Drawn, d => d.Texture != null && d.Texture.StartsWith("button"));
        // Moving the player onto the coin plays the pickup clip within a second, and the camera
        // settles at (3, 0, -10).
        GameObject.Find("Player").transform.position = GameObject.Find("Coin").transform.position;
        Player.Run(1f);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.clip != null && s.clip.name == "pickup");
        Assert.True(Vector3.Distance(new Vector3(3, 0, -10), Camera.main.transform.position) < 0.01f);

        // Talk is static and shows its text on screen within half a second.
        PlayerCharacter.Talk("Over here!");
        Player.Run(0.5f);
        Assert.True(Shown("Over here!"));
    }
    #endregion
}
