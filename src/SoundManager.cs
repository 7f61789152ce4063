/*
 * Plays the game's music and sound effects from clips loaded at startup out of the "sounds"
 * resources folder, keyed by clip name. A single looping music source fades between tracks:
 * PlayMusic on a busy source only records the waiting track, and Update lowers the volume each
 * frame, stops the source at zero and then starts that track. Effects go through a pool of
 * AudioSources that PlaySound reuses or grows, and PlayCyclic, Update and StopCyclic together run
 * start, looping middle and end clips as one sound. Three mute flags are read from and written to
 * StorageManager, so its instance must already be set when Start runs here.
 */
#define DEBUGMODE
using System.Collections.Generic;
using Name = Util.Id;

public class SoundManager : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Keys under which the mute flags are stored through StorageManager; each holds 1 for muted
    /// and 0 otherwise.
    /// </summary>
    public const string MUTED_TAG = "MUTED_TAG";
    public const string MUSIC_MUTED_TAG = "MUSIC_MUTED_TAG";
    public const string SOUNDS_MUTED_TAG = "SOUNDS_MUTED_TAG";


    /// <summary>
    /// Set by the first SoundManager to run Start; any later one destroys its own GameObject.
    /// </summary>
    private static SoundManager instance;

    /// <summary>
    /// Target level that Update fades the music back up to; PlayMusic overwrites it with each new
    /// track's scaled volume, so it changes at run time.
    /// </summary>
    public static float MAX_MUSIC_VOLUME = 0.8f;
    /// <summary>
    /// Multipliers on every requested volume: FX_VOLUME in PlaySound and Add3dSound, MUSIC_VOLUME
    /// in PlayMusic, so PlayMusic's default 0.2 becomes 0.2 * 0.7 = 0.14.
    /// </summary>
    public static float FX_VOLUME = 0.7f;
    public static float MUSIC_VOLUME = 0.7f;

    private UnityEngine.AudioSource m_musicSource;
    /// <summary>
    /// Pool of effect sources on this GameObject; it only grows, and PlaySound reuses idle entries.
    /// </summary>
    private List<UnityEngine.AudioSource> m_arrAudioSources;

    private Dictionary<string, UnityEngine.AudioClip> m_arrClips;
    /// <summary>
    /// Running cyclic sounds keyed by their middle clip name, so a second PlayCyclic with the same
    /// middle replaces the entry.
    /// </summary>
    private Dictionary<string, CyclicSound> m_arrCyclicSounds;

    /// <summary>
    /// Start plays once, Update switches to the looping Middle when it ends, StopCyclic sets End,
    /// and Update then removes the entry once cs.Source is no longer playing.
    /// </summary>
    public enum CyclicPhase
    {
        Start = 0, Middle, End
    }

    public class CyclicSound
    {
        public CyclicSound(string _start, string _middle, string _end)
        {
            StartSound = _start;
            MiddleSound = _middle;
            EndSound = _end;
        }

        public CyclicPhase Phase;
        public string StartSound;
        public string MiddleSound;
        public string EndSound;
        /// <summary>
        /// Source carrying the sound: the start clip's, then the middle clip's; StopCyclic does not
        /// store the end clip's source here.
        /// </summary>
        public UnityEngine.AudioSource Source;
    }


    private bool m_bMuted = false;
    private bool m_bMusicMuted = false;
    private bool m_bSoundsMuted = false;

    /// <summary>
    /// Track queued behind a fade-out; non-null means a fade is running, and an empty string fades
    /// to silence with nothing after it.
    /// </summary>
    private string m_strWaitingMusic;
    private float m_fWaitingVolume;

    public static SoundManager GetInstance()
    {
        return instance;
    }

    #region UNITY_METHODS

    private void Start()
    {
        DebugManager.Print("SoundManager::Start()");

        if (instance == null)
            instance = this;
        else
        {
            // The duplicate returns before any setup, so only the first instance owns sources and
            // clips.
            UnityEngine.Object.Destroy(gameObject);
            return;
        }

        m_arrAudioSources = new List<UnityEngine.AudioSource>();

        // Create music source
        m_musicSource = gameObject.AddComponent<UnityEngine.AudioSource>();

        // Read muted
        m_bMuted = StorageManager.GetInt(MUTED_TAG, 0) > 0;
        m_bMusicMuted = StorageManager.GetInt(MUSIC_MUTED_TAG, 0) > 0;
        m_bSoundsMuted = StorageManager.GetInt(SOUNDS_MUTED_TAG, 0) > 0;

        // Only the master flag is consulted here; the music flag instead keeps PlayMusic from
        // starting any track.
        m_musicSource.volume = m_bMuted ? 0 : MAX_MUSIC_VOLUME;

        // Load clips
        UnityEngine.AudioClip[] sounds = UnityEngine.Resources.LoadAll<UnityEngine.AudioClip>("sounds");

        m_arrClips = new Dictionary<string, UnityEngine.AudioClip>();
        // Clip names become keys, so two clips with the same name make Dictionary.Add throw.
        foreach (UnityEngine.AudioClip clip in sounds)
            m_arrClips.Add(clip.name, clip);



        m_arrCyclicSounds = new Dictionary<string, CyclicSound>();
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        DebugManager.Print("SoundManager::OnApplicationFocus() ", hasFocus);
        // Focus changes the volumes only; the player's mute flags stay as they are.
        m_musicSource.volume = (hasFocus && !m_bMuted && !m_bMusicMuted) ? MAX_MUSIC_VOLUME : 0;
        // Silencing the listener quiets every source, effects included, while the app lacks focus.
        UnityEngine.AudioListener.volume = hasFocus ? 1 : 0;
    }

    public bool IsMuted()
    {
        return m_bMuted;
    }

    public bool IsMusicMuted()
    {
        return m_bMusicMuted;
    }

    public bool IsSoundsMuted()
    {
        return m_bSoundsMuted;
    }

    /// <summary>
    /// Persists the master flag and applies it to the music at once; effects check the flags only
    /// when PlaySound starts one, so sounds already playing continue.
    /// </summary>
    public void SetMute(bool _muted)
    {
        DebugManager.Print("SoundManager::SetMute() ", _muted);

        m_bMuted = _muted;

        StorageManager.SetInt(MUTED_TAG, m_bMuted ? 1 : 0);

        m_musicSource.volume = (m_bMuted || m_bMusicMuted) ? 0 : MAX_MUSIC_VOLUME;
    }

    public void SetMusicMuted(bool muted)
    {
        UnityEngine.Debug.Log("SetMusicMuted :: " + muted);

        m_bMusicMuted = muted;

        StorageManager.SetInt(MUSIC_MUTED_TAG, m_bMusicMuted ? 1 : 0);

        m_musicSource.volume = (m_bMuted || m_bMusicMuted) ? 0 : MAX_MUSIC_VOLUME;
    }

    /// <summary>
    /// Only stores the flag; nothing already playing is stopped.
    /// </summary>
    public void SetSoundsMuted(bool muted)
    {
        m_bSoundsMuted = muted;
        StorageManager.SetInt(SOUNDS_MUTED_TAG, m_bSoundsMuted ? 1 : 0);
    }

    /// <summary>
    /// Stops just the first playing source whose clip has that name.
    /// </summary>
    public void StopSound(string sound)
    {
        foreach (UnityEngine.AudioSource source in m_arrAudioSources)
        {
            if (source.isPlaying && source.clip.name == sound)
            {
                source.Stop();
                return;
            }
        }
    }

    /// <summary>
    /// Starts a looping track at once when the source is idle, otherwise queues it for Update's
    /// fade-out. Example: PlayMusic("a", 0.5) scales to 0.35, and when it starts MAX_MUSIC_VOLUME
    /// becomes 0.35.
    /// </summary>
    public void PlayMusic(string music, float volume = 0.2f)
    {
        // With music muted the request is dropped, not queued.
        if (m_bMusicMuted)
            return;

        volume *= MUSIC_VOLUME;

        DebugManager.Print("SoundManager::PlayMusic", music, volume);

        // Ignores a track that is already playing, or already queued behind a playing one.
        if ((m_strWaitingMusic == music && m_musicSource.isPlaying) ||
            (m_musicSource.isPlaying && m_musicSource.clip.name == music))
        {
            DebugManager.Print("SoundManager::PlayMusic - already playing", music, volume);
            return;
        }

        if (m_musicSource.isPlaying)
        {
            DebugManager.Print("SoundManager::PlayMusic - deffered", music, volume);

            // A null track is stored as empty so the fade still runs but Update starts nothing
            // afterwards.
            m_strWaitingMusic = music == null ? string.Empty : music ;
            m_fWaitingVolume = volume;
        }
        else
        {
            // An unknown name leaves the source idle and changes nothing.
            if (m_arrClips.ContainsKey(music))
            {
                DebugManager.Print("SoundManager::PlayMusic - instant", music, volume);

                m_musicSource.clip = m_arrClips[music];
                m_musicSource.loop = true;
                MAX_MUSIC_VOLUME = volume;
                m_musicSource.volume = m_bMuted ? 0 : volume;
                m_musicSource.Play();
            }
        }
    }

    public void Update()
    {
        if (m_strWaitingMusic != null)
        {
            // Steps are per frame, not per second: from 0.35 the fade takes 350 frames to reach
            // zero.
            m_musicSource.volume -= 0.001f;

            if (m_musicSource.volume <= 0)
            {
                m_musicSource.Stop();

                // The source is stopped first so PlayMusic sees it idle and starts the queued
                // track at once.
                if (!string.IsNullOrEmpty(m_strWaitingMusic))
                    PlayMusic(m_strWaitingMusic, m_fWaitingVolume);

                m_strWaitingMusic = null;
            }
        }
        else if (m_musicSource.volume < MAX_MUSIC_VOLUME && !m_bMuted && !m_bMusicMuted )
        {
            // Fades back up toward MAX_MUSIC_VOLUME by the same per-frame step while neither mute
            // flag is set.
            m_musicSource.volume += 0.001f;
        }

        // Finished keys are collected and removed after the loop because a dictionary cannot be
        // changed while its keys are being enumerated.
        List<string> arrReleaseList = new List<string>();

        foreach( string key in m_arrCyclicSounds.Keys )
        {
            CyclicSound cs = m_arrCyclicSounds[key];
            if( cs.Phase == CyclicPhase.Start )
            {
                if( !cs.Source.isPlaying )
                {
                    cs.Phase = CyclicPhase.Middle;
                    // If PlaySound returns null because effects were muted meanwhile, Source stays
                    // the finished start source and the entry stays in Middle.
                    UnityEngine.AudioSource middleSource = PlaySound( cs.MiddleSound, true );
                    if( middleSource != null )
                        cs.Source = middleSource;
                }
            }

            if( cs.Phase == CyclicPhase.End )
            {
                if( !cs.Source.isPlaying )
                {
                    arrReleaseList.Add( key );
                }
            }
        }

        foreach ( string rem in arrReleaseList )
        {
            m_arrCyclicSounds.Remove( rem );
        }
    }

    #endregion

    #region SOUND_METHODS

    /// <summary>
    /// Picks among clips named mask0, mask1, ... by counting until a name is missing. Example: with
    /// step0 to step2 loaded, cnt ends at 3 and Range(0,3) gives 0, 1 or 2; with no mask0,
    /// Range(0,0) gives 0 and PlaySound finds no clip.
    /// </summary>
    public void PlayRandom( string mask, float volume )
    {
        int cnt = 0;
        while (m_arrClips.ContainsKey(mask + cnt))
            cnt++;

        PlaySound( mask + UnityEngine.Random.Range(0,cnt), false, volume );
    }

    public void PlayCyclic( string start, string middle, string end )
    {
        // Returns before creating an entry, so StopCyclic later finds nothing for this middle
        // name.
        if( m_bMuted || m_bSoundsMuted )
            return;

        CyclicSound cs = new CyclicSound(start, middle, end);
        m_arrCyclicSounds[middle] = cs;
        cs.Source = PlaySound( start, false );
    }

    /// <summary>
    /// Adds a new looping, fully spatial source to origin on every call, outside the pool, so
    /// repeated calls stack sources on that object; with linear rolloff it is silent beyond 5
    /// units.
    /// </summary>
    public void Add3dSound( UnityEngine.GameObject origin, string sound, float volume = 0.4f )
    {
        UnityEngine.AudioClip clip = null;

        volume *= FX_VOLUME;

        if (m_arrClips.ContainsKey(sound))
            clip = m_arrClips[sound];

        if( clip != null )
        {
            UnityEngine.AudioSource source = origin.AddComponent<UnityEngine.AudioSource>();
            source.spatialBlend = 1.0f;
            source.spread = 180;
            source.rolloffMode = UnityEngine.AudioRolloffMode.Linear;
            source.maxDistance = 5;

            source.volume = volume;
            source.loop = true;
            source.clip = clip;
            source.Play();
        }
    }

    /// <summary>
    /// Stops the current part, plays the end clip once and marks the entry End so Update removes
    /// it.
    /// </summary>
    public void StopCyclic( string middle )
    {
        if( m_arrCyclicSounds.ContainsKey( middle ) )
        {
            CyclicSound cs = m_arrCyclicSounds[middle];
            cs.Source.Stop();

            cs.Phase = CyclicPhase.End;
            PlaySound( cs.EndSound, false );
        }
    }

    /// <summary>
    /// Chooses a source in three passes: one whose last clip has this name, else any idle one, else
    /// a new one added to the pool. A matching source that is still playing is returned without
    /// restarting unless stopIfPlaying is set. Returns null when muted.
    /// </summary>
    public UnityEngine.AudioSource PlaySound(string sound, bool loop = false, float volume = 0.4f, bool stopIfPlaying = false)
    {
        if( m_bMuted || m_bSoundsMuted )
            return null;

        volume *= FX_VOLUME;

        UnityEngine.AudioSource source = null;

        foreach (UnityEngine.AudioSource _source in m_arrAudioSources)
        {
            // Skips destroyed sources and ones that have never had a clip.
            if( _source == null || _source.clip == null )
                continue;

            if ( _source.clip.name == sound )
            {
                source = _source;
                if (source.isPlaying)
                {
                    if (stopIfPlaying)
                    {
                        source.Stop();
                        source.Play();
                    }

                    return source;
                }

                break;
            }
        }

        if( source == null )
        {
            foreach( UnityEngine.AudioSource _source in m_arrAudioSources )
            {
                if( !_source.isPlaying )
                {
                    source = _source;
                    break;
                }
            }
        }
       

        if (source == null)
        {
            source = gameObject.AddComponent<UnityEngine.AudioSource>();
            m_arrAudioSources.Add(source);
        }

        UnityEngine.AudioClip clip = null;

        if (m_arrClips.ContainsKey(sound))
            clip = m_arrClips[sound];

        // For an unknown name the chosen, possibly new, source is returned unchanged and silent.
        if (clip != null)
        {
            source.volume = volume;
            source.loop = loop;
            source.clip = clip;
            source.Play();
        }

        return source;
    }

#endregion

    public bool IsMusicPlaying()
    {
        return m_musicSource.isPlaying;
    }
}
