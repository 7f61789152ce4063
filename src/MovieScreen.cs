/*
 * Plays a scripted slideshow movie. A text resource under movies/ is parsed into frames of layered
 * sprites, and each frame moves the movie camera by a pan or zoom over its duration. Subtitles,
 * coloured fades and a skip button are drawn on top with immediate-mode GUI. Start loads the
 * script through LoadMovie and then chains the frames through callbacks, so each frame's
 * completion plays the next one and the last sets m_bStopped. Frames reach the camera and the
 * subtitle fields through the static Instance set in Awake. Update advances fades and subtitles
 * each frame and, once playback ends, sends one navigation event.
 */
#define DEBUGMODE

using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Globalization;

public class MovieScreen : BaseScreen
{
    /// <summary>
    /// Resource name under movies/ that Start loads. The value "Intro" also makes AnimateOut pick
    /// the gears4 dimmer texture.
    /// </summary>
    public static string CurrentMoviePath = "Intro";
    /// <summary>
    /// When set, the skip button is hidden once playback has ended.
    /// </summary>
    public static bool       FromGame        = false;
    public Camera            MovieCamera;
    public Font              MovieFont;
    /// <summary>
    /// Rewritten each frame by MovieFrame.GetSubtitle from the active dialog line, and drawn by
    /// OnGUI.
    /// </summary>
    public string            Subtitles = "Subs go here...";
    /// <summary>
    /// True means fading out toward the frame's out colour, and false means fading in from its in
    /// colour. GetSubtitle sets it from the animation timer, and it is reset to false whenever a
    /// frame starts.
    /// </summary>
    public bool              TransitionGrow;
    /// <summary>
    /// Speaker of the active dialog line, set by GetSubtitle. Update maps it to the subtitle
    /// colour.
    /// </summary>
    public Speaker           SpeakerName;

    /// <summary>
    /// Assigned in Awake. MovieFrame reaches the camera, the transform and the subtitle fields
    /// through it, so frames can play only after Awake has run.
    /// </summary>
    public static MovieScreen Instance;

    /// <summary>
    /// One parsed frame of the script. LoadMovie fills its public fields, Play builds its sprite
    /// layers and animates the camera, and the animation's completion destroys those layers again.
    /// </summary>
    private class MovieFrame
    {
        public string                    Title;
        public int                       Index;             // index of this frame
        public float                     Duration;          // length of the frame
        public float                     LayerOffset;       // space between each layer
        public float                     CameraOffset;      // distance of the camera from the first layer
        public FrameEffect               EffectType;        // pan / zoom, etc.
        public float                     EffectMagnitude;   // distance of pan / zoom
        public float                     InDuration;        // time it takes to fade in
        public float                     OutDuration;       // time it takes to fade out
        public Color                     InColor;           // default is black, for fading in
        public Color                     OutColor;          // default is black, for fading out
        public List<Texture2D>           Textures;          // collection of textures for a single frame - per layer
        public List<Vector2>             Positions;         // collection of layer positions (screen origin is 0,0)
        public List<float>               Scales;            // collection of layer scales
        public List<FrameDialog>         Dialogs;           // collection of the subtitles that run over time

        private List<GameObject>                arrLayers = new List<GameObject>();
        private AnimationManager.AnimationData  mFrameAnimationData;
        private bool                            mIsFinished = false;

        public MovieFrame()
        {}

        /// <summary>
        /// Builds the layers first, which also resets the camera, and then starts a linear
        /// animation. The animation moves the camera from that reset position by the effect's
        /// offset over Duration. Because the target is read after CreateLayers, the offset is
        /// always relative to the frame's own starting camera position.
        /// </summary>
        public void Play(Util.GenericCallback nextScenePlay)
        {
            // create the layers
            CreateLayers();
            // determine translation
            Vector3 endPosition = Vector3.zero;
            // Pans move the camera along x or y by EffectMagnitude. Zooms move it along z, and
            // ZOOM_IN increases z, toward the layers when CameraOffset is positive. NONE leaves a
            // zero offset, so the camera holds still for Duration.
            switch (EffectType)
            {
	            case FrameEffect.PAN_DOWN:
                    endPosition = new Vector3(0, -EffectMagnitude, 0);
                    break;
	            case FrameEffect.PAN_LEFT:
                    endPosition = new Vector3(-EffectMagnitude, 0, 0);
                    break;
	            case FrameEffect.PAN_RIGHT:
                    endPosition = new Vector3(EffectMagnitude, 0, 0);
                    break;
                case FrameEffect.PAN_UP:
                    endPosition = new Vector3(0, EffectMagnitude, 0);
                    break;
                case FrameEffect.ZOOM_IN:
                    endPosition = new Vector3(0, 0, EffectMagnitude);
                    break;
                case FrameEffect.ZOOM_OUT:
                    endPosition = new Vector3(0, 0, -EffectMagnitude);
                    break;
                case FrameEffect.NONE:
                    break;
            }
            // animate
            mFrameAnimationData = AnimationManager.GetInstance().StartAnimation(Instance.MovieCamera.gameObject,
                                                                             Instance.MovieCamera.transform.position + endPosition,
                                                                             Instance.MovieCamera.transform.localScale, Instance.MovieCamera.transform.rotation,
                                                                             Duration, AnimationManager.AnimationType.Linear, () =>
                                                                             {
                                                                                 mIsFinished = true;
                                                                                 // The next frame is started before this frame's
                                                                                 // layers are destroyed, so its layers exist before
                                                                                 // the old ones go. For the last frame, the callback
                                                                                 // sets the screen's m_bStopped.
                                                                                 if (nextScenePlay != null) nextScenePlay.Invoke();
                                                                                 DestroyLayers();
                                                                             });
        }

        /// <summary>
        /// Stop this frame and go to the next
        /// </summary>
        public void Skip()
        {
            // Flags the animation handle created in Play. Play must have run first, because
            // mFrameAnimationData is assigned only there.
            mFrameAnimationData.Stopped = true;
        }

        // determine the subtitle given the movie time
        public void GetSubtitle()
        {
            // determine the frame
            int index = 0;
            // Sums dialog durations until the running total passes the animation timer, and the
            // dialog that crossed it is the active one. For example, with durations 2, 3 and 4 and
            // a timer of 4, the totals are 2 and then 5, so index 1 is chosen. Once the timer
            // passes 9, the loop runs out and the last dialog stays selected.
            float count = 0f;
            for (int i = 0; Dialogs != null && i < Dialogs.Count; i++)
            {
                index = i;
                count += Dialogs[i].Duration;
                if (count > mFrameAnimationData.Timer)
                {
                    break;
                }
            }
            // determine the transition
            if (mFrameAnimationData.Timer > mFrameAnimationData.Duration - OutDuration)
            {
                // Inside the final OutDuration of the animation the fade switches to growing, and
                // inside the first InDuration it switches back. Between the two windows,
                // TransitionGrow keeps whatever value it had.
                MovieScreen.Instance.TransitionGrow = true;
            }
            if (mFrameAnimationData.Timer < InDuration)
            {
                MovieScreen.Instance.TransitionGrow = false;
            }
            // set the current subtitle and the corresponding speaker
            if (Dialogs != null && Dialogs.Count > 0)
            {
                // With no *dialog block, Dialogs is null and the previous subtitle text and
                // speaker stay on screen.
                MovieScreen.Instance.Subtitles = Dialogs[index].Text;
                MovieScreen.Instance.SpeakerName = Dialogs[index].Name;
            }
        }

        // turn the colleciton of textures into individual layers
        private void CreateLayers()
        {
            // Each texture becomes a SpriteRenderer child of the movie screen, named after its
            // texture and recorded in arrLayers so DestroyLayers can remove it.
            var i = 0;
            foreach(var texture in Textures)
            {
                // create a game object that is a child of the MovieScreen obj
                var layer = new GameObject(texture.name);
                layer.AddComponent<SpriteRenderer>();
                layer.GetComponent<SpriteRenderer>().sprite = texture.ToSprite();
                // Positions and Scales are indexed in step with Textures, and LoadMovie pads them
                // so every texture has an entry. Depth is i times LayerOffset: with an offset of
                // 10 and three textures, the layers sit at z 0, 10 and 20.
                layer.transform.position   = new Vector3(Positions[i].x, Positions[i].y, i * LayerOffset);
                layer.transform.localScale = new Vector3(Scales[i], Scales[i], Scales[i]);
                layer.transform.parent     = MovieScreen.Instance.transform;
                arrLayers.Add(layer);
                i++;
            }
            // set the camera position
            var initialLayerPos = arrLayers[0].transform.position;
            // The camera is reset to x = y = 0, CameraOffset in front of the first layer. With the
            // first layer at z 0 and CameraOffset 20, it sits at z -20. The frame needs a texture
            // block with at least one line, since arrLayers[0] is read.
            MovieScreen.Instance.MovieCamera.transform.position = new Vector3(0, 0, initialLayerPos.z - CameraOffset);
        }

        private void DestroyLayers()
        {
            // Destroys each layer object this frame created; the list keeps its entries.
            foreach (var o in arrLayers)
            {
                GameObject.Destroy(o);
            }
        }
    }

    /// <summary>
    /// One timed subtitle line from a *dialog block. Its Duration feeds GetSubtitle's running
    /// total.
    /// </summary>
    private class FrameDialog
    {
        public Speaker   Name;
        public string    Text;
        public float     Duration;

        public FrameDialog()
        {}
    }

    /// <summary>
    /// Parsed by exact name from the fifth field of a *frame line. A frame that omits the field
    /// keeps the default NONE.
    /// </summary>
    public enum FrameEffect
    {
        NONE,
        ZOOM_IN,
        ZOOM_OUT,
        PAN_LEFT,
        PAN_RIGHT,
        PAN_UP,
        PAN_DOWN
    }

    /// <summary>
    /// Parsed by exact name from the second field of a dialog line. NONE, the default, draws the
    /// subtitle in white.
    /// </summary>
    public enum Speaker
    {
        NONE,
        BILLY,
        AMBER
    }

    /// <summary>
    /// Frames in script order, filled by LoadMovie and played by index from Start.
    /// </summary>
    private List<MovieFrame>  m_arrMovieFrames;
    /// <summary>
    /// Serves two roles. LoadMovie builds each frame in it and clears it on #frame. Afterwards,
    /// Start's callbacks point it at the playing frame, which Update and OnGUI act on.
    /// </summary>
    private MovieFrame        m_currentFrame;
    private Color             m_subColor = Color.white;
    private Color             m_transitionColor = Color.black;
    private Color             m_transitionInColor = Color.black;
    private Color             m_transitionOutColor = Color.black;
    private Texture2D         m_texBlackScreen;
    private Texture2D         m_texSubtitleBackground;
    private Texture2D         m_texSkipBackground;
    private Texture2D         m_texSkipButton;
    private Texture2D         m_texSkipButtonPressed;
    private Texture2D         m_texTickerSkipButton;
    private Rect              m_rectSubtitleBackground;
    private Rect              m_rectSubtitles;
    private Rect              m_rectSkipBackground;
    private Rect              m_rectSkip;
    private Rect              m_tickerSkipRect;
    private Rect              m_rectFullScreen;
    private GUIStyle          m_subStyle;
    private GUIStyle          m_skipStyle;
    private GUIStyle          m_tickerStyle;
    private Dimmer            m_dimmer;

    /// <summary>
    /// Parser state for LoadMovie. Each flag is set by a *name line and cleared by the matching
    /// #name line, and the lines in between go to that block's parser.
    /// </summary>
    private bool              m_bParsingInColor;
    private bool              m_bParsingOutColor;
    private bool              m_bParsingTextures;
    private bool              m_bParsingDialogs;
    private bool              m_bParsingFrame;
    private bool              m_bStarted;
    private bool              m_bStopped;
    private bool              m_bExiting;
    private bool              m_bShowSkip = true;
    private bool              m_bConsoleMode;
    private bool              m_bModeSet;
    /// <summary>
    /// Fade timers advance by Time.smoothDeltaTime*60, so durations count in sixtieths of a second.
    /// An InDuration of 30 fades over about half a second.
    /// </summary>
    private float             m_fTransitionInTimer;
    private float             m_fTransitionInDuration;
    private float             m_fTransitionOutTimer;
    private float             m_fTransitionOutDuration;
    /// <summary>
    /// Opacity of the full-screen fade overlay: 1 is solid colour and 0 is clear.
    /// </summary>
    private float             m_fTransitionAlpha;
    
    public override void Awake()
    {
        base.Awake();

        Instance = this;
        Camera.main.backgroundColor = Color.white;
        m_strBackName = "MapScreen";
    }

    // this will run through the frames
    public void Start()
    {
            
        // With both flags false, OnGUI shows the black screen and Update sends no exit event until
        // the chain starts.
        m_bStarted = false;
        m_bStopped = false;
        
        LoadMovie(CurrentMoviePath);

        // start each frame one at a time
        var frameCallbacks = new Util.GenericCallback[m_arrMovieFrames.Count];
        // Callbacks are built from the last frame backward. Each lambda reads
        // frameCallbacks[localIndex + 1] only when it is invoked, so every entry is filled before
        // frameCallbacks[0] runs. localIndex copies i so each lambda keeps its own index.
        for(var i = m_arrMovieFrames.Count-1; i >= 0; i--)
        {
            var localIndex = i;
            frameCallbacks[localIndex] =
            () => {
                // if it is the last frame..
                if (localIndex == m_arrMovieFrames.Count - 1)
                {
                    // The last frame's completion sets m_bStopped, which Update treats as the end
                    // of the movie. In a one-frame movie this branch also handles index 0, so
                    // frameCallbacks[1] is never read.
                    m_arrMovieFrames[localIndex].Play(() => { m_bStopped = true; });
                    m_bStarted = true;
                }
                // if this is the first frame
                else if (localIndex == 0)
                {
                    // start the next one
                    m_arrMovieFrames[0].Play(frameCallbacks[1]);
                    // Only the first and last branches set m_bStarted; middle frames always run
                    // after the first has already set it.
                    m_bStarted = true;
                }
                // NOT first, or last frame
                else
                {
                    m_arrMovieFrames[localIndex].Play(frameCallbacks[localIndex + 1]);
                }
                // progression stuff
                m_currentFrame = m_arrMovieFrames[localIndex];
                // Switching frames copies the new frame's fade colours and durations into the
                // screen and restarts the fade-in from zero.
                m_currentFrame.Index = localIndex;
                m_transitionInColor = m_currentFrame.InColor;
                m_transitionOutColor = m_currentFrame.OutColor;
                m_fTransitionInDuration = m_currentFrame.InDuration;
                m_fTransitionOutDuration = m_currentFrame.OutDuration;
                m_fTransitionInTimer = 0f;
                TransitionGrow = false;
            };
           
        }
        // Starts the chain synchronously. The movie needs at least one frame, because index 0 is
        // read directly.
        frameCallbacks[0].Invoke();

        // setup GUI ------------------------------------------------------------------------------------------------------
        m_subStyle = new GUIStyle();
        m_subStyle.alignment = TextAnchor.MiddleCenter;
        m_subStyle.font      = MovieFont;
        m_subStyle.fontSize  = TextManager.ResizeText(40);
        m_subStyle.normal.textColor = Color.white;
        m_subStyle.wordWrap  = true;

        // The subtitle bar spans the full width and is 0.12 of the width tall. Its top sits 0.14
        // of the width above the bottom, leaving 0.02 below it. At 1920x1080 it runs from y 811.2
        // to 1041.6.
        m_rectSubtitleBackground = new Rect(0, Screen.height-Screen.width*0.14f, Screen.width, Screen.width*0.12f);
        m_rectSubtitles          = new Rect(m_rectSubtitleBackground.x + m_rectSubtitleBackground.width*0.065f,
                                            m_rectSubtitleBackground.y + m_rectSubtitleBackground.height*0.28f,
                                            m_rectSubtitleBackground.width*0.79f, m_rectSubtitleBackground.height*0.55f);
        // The skip panel is 13% of the bar's width and ends 0.5% of that width before the bar's
        // right edge. The skip button fills the middle half of the panel's width.
        m_rectSkipBackground     = new Rect(m_rectSubtitleBackground.xMax - m_rectSubtitleBackground.width*0.135f,
                                            m_rectSubtitleBackground.y + m_rectSubtitleBackground.height*0.13f,
                                            m_rectSubtitleBackground.width*0.13f, m_rectSubtitleBackground.height*0.86f);
        m_rectSkip               = new Rect(m_rectSkipBackground.x + m_rectSkipBackground.width*0.25f,
                                            m_rectSkipBackground.y + m_rectSkipBackground.height*0.32f,
                                            m_rectSkipBackground.width*0.5f, m_rectSkipBackground.height*0.55f);
        // The console ticker button is a square 0.75 of the skip button's height. It is shifted up
        // and left by 0.3 of that height, so it overlaps the button's top-left corner.
        m_tickerSkipRect         = new Rect(m_rectSkip.x - m_rectSkip.height*0.3f, m_rectSkip.y - m_rectSkip.height*0.3f, m_rectSkip.height*0.75f, m_rectSkip.height*0.75f);
        m_rectFullScreen         = new Rect(0, 0, Screen.width, Screen.height);
        m_texBlackScreen         = Resources.Load<Texture2D>("rect");
        m_texSubtitleBackground  = Resources.Load<Texture2D>("ui/movie_bar");
        m_texSkipBackground      = Resources.Load<Texture2D>("ui/map_background");
        m_texSkipButton          = Resources.Load<Texture2D>("ui/skip_button");
        m_texSkipButtonPressed   = Resources.Load<Texture2D>("ui/skip_button_pressed");
        m_texTickerSkipButton    = SkinManager.GetTexture("X");
        
        m_skipStyle              = new GUIStyle();
        // Hover reuses the normal texture, so only pressing changes the image.
        m_skipStyle.normal.background = m_skipStyle.hover.background = m_texSkipButton;
        m_skipStyle.active.background = m_texSkipButtonPressed;

        m_tickerStyle            = new GUIStyle();

        // Created once here and reused by AnimateOut.
        m_dimmer = gameObject.AddComponent<Dimmer>();
        m_dimmer.Init(true, true, true);
        
    }

    /// <summary>
    /// Reuses the Dimmer added in Start and hands its completion on to cbAnimateOut.
    /// </summary>
    public override void AnimateOut(BaseScreen.ButtonCallback cbAnimateOut)
    {
        // set dimmer image based on splash (intro) or not (movie)
        if (CurrentMoviePath == "Intro")
        {
            m_dimmer.SetTexture("gears4", 0.04f);
        }
        else
        {
           m_dimmer.SetTexture("gears", 0.04f);
        }

        m_dimmer.Init(false, true, true);
        m_dimmer.Callback = () => cbAnimateOut.Invoke();
    }

    public void Update()
    {
        // Console mode is decided once, on the first Update where SkinManager reports that it is
        // loaded. Until then the ticker skip button stays hidden.
        if(! m_bModeSet)
        {
            if(SkinManager.IsLoaded())
            {
                m_bConsoleMode = SkinManager.Platform != SkinManager.PlatformType.Mobile;
                m_bModeSet     = true;
            }
        }

        // After the exit event has been sent, Update does nothing more, so the event fires only
        // once.
        if (m_bExiting)
        {
            return;
        }

        // do movie transition stuffs
        if(TransitionGrow && m_fTransitionOutTimer < m_fTransitionOutDuration)
        {
            // Fade-out: the timer rises and alpha goes from 0 to 1 over OutDuration ticks.
            m_fTransitionOutTimer += Time.smoothDeltaTime*60f;
            m_transitionColor = m_transitionOutColor;
            m_fTransitionAlpha = Mathf.Clamp01(m_fTransitionOutTimer / m_fTransitionOutDuration);
        }
        // Fade-in: alpha runs from 1 toward 0 over InDuration ticks. With InDuration 30 at 60 fps,
        // alpha is about 0.5 after 15 frames. A zero duration skips its branch, because the timer
        // check fails, so there is no division by zero.
        if(! TransitionGrow && m_fTransitionInTimer < m_fTransitionInDuration)
        {
            m_fTransitionInTimer += Time.smoothDeltaTime*60f;
            m_transitionColor = m_transitionInColor;
            m_fTransitionAlpha = Mathf.Clamp01(1f - (m_fTransitionInTimer / m_fTransitionInDuration));
            // Clearing the out timer here lets the next fade-out start from zero.
            m_fTransitionOutTimer = 0f;
        }

        // get the subtitles
        if (m_bStarted && !m_bStopped && m_currentFrame != null)
        {
            // Refreshes the subtitle text and speaker from the playing frame, then picks the
            // speaker's colour.
            m_currentFrame.GetSubtitle();
            if (SpeakerName == Speaker.BILLY)
            {
                m_subColor = ConstantManager.BILLY_COLOR;
            }
            else if(SpeakerName == Speaker.AMBER)
            {
                m_subColor = ConstantManager.AMBER_COLOR;
            }
            else
            {
                m_subColor = Color.white;
            }
        }

        // the movie has finished, move on
        if (m_bStarted && m_bStopped)
        {
            m_bExiting = true;

            if(FromGame)
            {
                m_bShowSkip = false;
            }

            // INTRO_PLAYED reads 0 until a movie on this screen first reaches its end. That run
            // stores 1 and sends first_level, and later runs send finished.
            if(StorageManager.GetInt("INTRO_PLAYED", 0) == 0)
            {
                StorageManager.SetInt("INTRO_PLAYED", 1);
                NavManager.GetInstance().SendEvent("first_level");
           }
            else
            {
                NavManager.GetInstance().SendEvent("finished");
            }
        }

    }

    public void OnGUI()
    {
        // While a frame plays, this draws the fade overlay, then the subtitle bar, then the
        // speaker-coloured text, in that order so the text sits on top.
        if (m_bStarted && !m_bStopped)
        {
            // show transition frame
            if (m_fTransitionAlpha > 0.01f)
            {
                // Tints the rect texture with the frame's in or out colour at the fade alpha.
                GUI.color = new Color(m_transitionColor.r, m_transitionColor.g, m_transitionColor.b, m_fTransitionAlpha);
                GUI.DrawTexture(m_rectFullScreen, m_texBlackScreen);
            }

            GUI.color = Color.white;
            GUI.DrawTexture(m_rectSubtitleBackground, m_texSubtitleBackground);
            GUI.color = m_subColor;
            GuiManager.ShadowLabel(m_rectSubtitles, new GUIContent(Subtitles), m_subStyle);
        }
        // show a full black screen if this is an empty splash screen
        if ((!m_bStarted && !m_bStopped) || (m_bStarted && m_bStopped))
        {
            // Equal flags mean no frame is playing, either before the chain starts or after the
            // last frame ends while navigation takes over.
            GUI.color = Color.black;
            GUI.DrawTexture(m_rectFullScreen, m_texBlackScreen);
        }

        GUI.color = Color.white;
        // The skip panel is drawn in every state; the button on it appears only while m_bShowSkip
        // holds.
        GUI.DrawTexture(m_rectSkipBackground, m_texSkipBackground);

        if (m_bShowSkip)
        {
            // next page
            if (GUI.Button(m_rectSkip, string.Empty, m_skipStyle) || (m_bConsoleMode && GUI.Button(m_tickerSkipRect, m_texTickerSkipButton, m_tickerStyle)) || InputManager.GetInstance().Get(InputManager.ActionType.X))
            {
                // The || short-circuits, so the ticker button is drawn only in console mode and
                // only when the main button was not clicked this event. Any of the three inputs
                // stops the current frame's animation.
                m_currentFrame.Skip();
            }
        }
        
        
    }

    /// <summary>
    /// Parses the script line by line. Blocks open with *name and close with #name, matched by
    /// Contains anywhere in the line. Fields are split on runs of spaces, and numbers parse with
    /// the invariant culture, so decimals use a point.
    /// </summary>
    private void LoadMovie(string path)
    {
        // load the frames that compose the entire movie
        m_arrMovieFrames = new List<MovieFrame>();

        var movieFile = Resources.Load<TextAsset>("movies/" + path).text;

        //  each line is its own object, raw text
        string[] lines = movieFile.Replace('\r', '\n').Split('\n');
        foreach (var line in lines)
        {
            // remove any empty lines that may have been in the file
            var trimmedLine = line.Trim();
            if (string.IsNullOrEmpty(trimmedLine))
            {
                continue;
            }
            // start
            else if (trimmedLine.Contains("*music"))
            {
                var musicSections = trimmedLine.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                // The second token names the track passed to PlayMusic.
                SoundManager.GetInstance().PlayMusic(musicSections[1], 0.2f);
            }
            // manage where we are
            if (trimmedLine.Contains("*frame"))
            {
                m_bParsingFrame = true;
                // *frame fields are duration, layer offset, camera offset, effect name, effect
                // magnitude and then title words. For example, *frame 5 10 20 ZOOM_IN 3 gives
                // Duration 5, LayerOffset 10, CameraOffset 20, ZOOM_IN and magnitude 3. Fields
                // left off keep 0 or NONE.
                var frameObjects = trimmedLine.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                m_currentFrame = new MovieFrame(); 
                if (frameObjects.Length > 1)
                {
                    m_currentFrame.Duration = float.Parse(frameObjects[1], CultureInfo.InvariantCulture);
                    if(frameObjects.Length > 2)
                    {
                        m_currentFrame.LayerOffset = float.Parse(frameObjects[2], CultureInfo.InvariantCulture);
                        if (frameObjects.Length > 3)
                        {
                            m_currentFrame.CameraOffset = float.Parse(frameObjects[3], CultureInfo.InvariantCulture);
                            if (frameObjects.Length > 4)
                            {
                                m_currentFrame.EffectType = (FrameEffect)System.Enum.Parse(typeof(FrameEffect), frameObjects[4]);
                                if (frameObjects.Length > 5)
                                {
                                    m_currentFrame.EffectMagnitude = float.Parse(frameObjects[5], CultureInfo.InvariantCulture);
                                    if (frameObjects.Length > 6)
                                    {
                                        for (int j = 6; j < frameObjects.Length; j++)
                                        {
                                            // Title words are rejoined with a space after each, so
                                            // Opening shot becomes "Opening shot ".
                                            m_currentFrame.Title += frameObjects[j] + " ";    
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (trimmedLine.Contains("#frame"))
            {
                m_bParsingFrame = false;
                // Closing a frame appends it to the list and clears the frame being built.
                m_arrMovieFrames.Add(m_currentFrame);
                m_currentFrame = null;
            }
            else if(m_bParsingFrame)
            {
                // parse out the elements
                // the presets
                if (trimmedLine.Contains("*in"))
                {
                    // *in and *out blocks hold a colour token for Util.ColorFromString and an
                    // optional fade duration. Each block's markers are tested in a separate if, so
                    // a line is offered to every block whose flag is set.
                    m_bParsingInColor = true;
                }
                else if (trimmedLine.Contains("#in"))
                {
                    m_bParsingInColor = false;
                }
                else if (m_bParsingInColor)
                {
                    var inObjects = trimmedLine.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (inObjects.Length > 0)
                    {
                        m_currentFrame.InColor = Util.ColorFromString(inObjects[0]);
                        if (inObjects.Length > 1)
                        {
                            m_currentFrame.InDuration = float.Parse(inObjects[1], CultureInfo.InvariantCulture);
                        }
                    }
                }
                if (trimmedLine.Contains("*out"))
                {
                    m_bParsingOutColor = true;
                }
                else if (trimmedLine.Contains("#out"))
                {
                    m_bParsingOutColor = false;
                }
                else if (m_bParsingOutColor)
                {
                    var outObjects = trimmedLine.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (outObjects.Length > 0)
                    {
                        m_currentFrame.OutColor = Util.ColorFromString(outObjects[0]);
                        if (outObjects.Length > 1)
                        {
                            m_currentFrame.OutDuration = float.Parse(outObjects[1], CultureInfo.InvariantCulture);
                        }
                    }
                }

                // textures and layers
                if (trimmedLine.Contains("*texture"))
                {
                    m_bParsingTextures = true;
                    // Opening a texture block starts fresh lists, replacing any from an earlier
                    // block in the same frame.
                    m_currentFrame.Textures = new List<Texture2D>();
                    m_currentFrame.Positions = new List<Vector2>();
                    m_currentFrame.Scales = new List<float>();
                }
                else if (trimmedLine.Contains("#texture"))
                {
                    m_bParsingTextures = false;
                }
                else if (m_bParsingTextures)
                {
                    // Texture lines give a resource name under movies/, then an optional x y
                    // position and scale, as in sky 0 2 1.5. The position needs both coordinates,
                    // so sky 3 gets (0,0) and scale 1.
                    var textureObj = trimmedLine.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                    Texture2D texture = null;
                    if (textureObj.Length > 0)
                    {
                        texture = Resources.Load<Texture2D>("movies/" + textureObj[0]);
                        if (textureObj.Length > 2)
                        {
                            var pos = new Vector2(float.Parse(textureObj[1], CultureInfo.InvariantCulture), float.Parse(textureObj[2], CultureInfo.InvariantCulture));
                            m_currentFrame.Positions.Add(pos);
                            if (textureObj.Length > 3)
                            {
                                m_currentFrame.Scales.Add(float.Parse(textureObj[3], CultureInfo.InvariantCulture));
                            }
                        }
                    }
                    m_currentFrame.Textures.Add(texture);
                    // Padding keeps Positions and Scales the same length as Textures, which
                    // CreateLayers relies on when indexing them.
                    if (m_currentFrame.Positions.Count < m_currentFrame.Textures.Count) m_currentFrame.Positions.Add(Vector2.zero);
                    if (m_currentFrame.Scales.Count < m_currentFrame.Textures.Count) m_currentFrame.Scales.Add(1f);
                }

                if (trimmedLine.Contains("*dialog"))
                {
                    m_bParsingDialogs = true;
                    // Opening a dialog block starts a fresh list for this frame.
                    m_currentFrame.Dialogs = new List<FrameDialog>();
                }
                else if (trimmedLine.Contains("#dialog"))
                {
                    m_bParsingDialogs = false;
                }
                else if (m_bParsingDialogs)
                {
                    // Dialog lines give a duration, a speaker name and then words joined with
                    // trailing spaces. For example, 2.5 BILLY Hello there gives Duration 2.5 and
                    // Text "Hello there ".
                    var diagObjs = trimmedLine.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                    var dialog = new FrameDialog();
                    if(diagObjs.Length > 0)
                    {
                        dialog.Duration = float.Parse(diagObjs[0], CultureInfo.InvariantCulture);
                        if(diagObjs.Length > 1)
                        {
                            dialog.Name = (Speaker)System.Enum.Parse(typeof(Speaker), diagObjs[1]);
                            if (diagObjs.Length > 2)
                            {
                                for (int j = 2; j < diagObjs.Length; j++)
                                {
                                    dialog.Text += diagObjs[j] + " ";
                                }
                            }
                        }
                    }
                    m_currentFrame.Dialogs.Add(dialog);
                }
            }
        }
    }
}
