using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs tweens: moves/scales/rotates GameObjects, or animates a GUI rectangle and opacity that
/// the caller reads back from the AnimationData each frame. Every tween is stepped in Update and
/// calls its onDone once, when it reaches its duration or when its Stopped flag is set.
///
/// Times are in frames at 60 fps (Time.deltaTime * 60), as the rest of the game's animation
/// timers (PopupManager, MovieScreen, TextManager): a duration of 60 lasts one second.
/// </summary>
public class AnimationManager : MonoBehaviour
{
    // Singleton Instance.
    private static AnimationManager instance;

    // Tween time units per second.
    private const float FRAMES_PER_SECOND = 60f;

    // Length of FadeTextMesh, in frames.
    private float m_fFadeDuration = 60f;

    /// <summary>
    /// Easing curves.
    /// </summary>
    public enum AnimationType
    {
        Linear,
        EaseIO,
        EaseO,
        ElasticEaseIO
    }

    /// <summary>
    /// One running tween. Callers read Rectangle/Opacity (GUI tweens) and Timer/Duration, and
    /// may set Stopped to end it at once (its onDone still runs).
    /// </summary>
    public class AnimationData
    {
        // Current values of a GUI tween.
        public Rect Rectangle;
        public float Opacity;

        // Set to end the tween; onDone is still called.
        public bool Stopped;

        // Elapsed time and length, in frames.
        public float Timer;
        public float Duration;

        internal AnimationType Type;
        internal Util.GenericCallback OnDone;

        // GameObject tween
        internal bool IsObjectAnimation;
        internal GameObject Target;
        internal Vector3 StartPosition, EndPosition;
        internal Vector3 StartScale, EndScale;
        internal Quaternion StartRotation, EndRotation;

        // GUI tween
        internal Rect StartRectangle, EndRectangle;
        internal float StartOpacity, EndOpacity;
    }

    private List<AnimationData> m_arrAnimations = new List<AnimationData>();

    public static AnimationManager GetInstance()
    {
        return instance;
    }

    #region UNITY_METHODS

    public void Awake()
    {
        DebugManager.Print("AnimationManager::Awake()");

        if (instance != null)
        {
            DestroyImmediate(this);
            return;
        }

        instance = this;

        DontDestroyOnLoad(this);
    }

    public void Update()
    {
        if (m_arrAnimations.Count == 0)
            return;

        // onDone callbacks may start new tweens, so step a copy.
        List<AnimationData> arrCurrent = new List<AnimationData>(m_arrAnimations);

        foreach (AnimationData data in arrCurrent)
        {
            // The animated object went away (e.g. with its scene): drop the tween.
            if (data.IsObjectAnimation && data.Target == null)
            {
                m_arrAnimations.Remove(data);
                continue;
            }

            if (!data.Stopped)
            {
                data.Timer = Mathf.Min(data.Timer + Time.deltaTime * FRAMES_PER_SECOND, data.Duration);
                Apply(data);

                if (data.Timer >= data.Duration)
                    data.Stopped = true;
            }

            if (data.Stopped)
            {
                m_arrAnimations.Remove(data);

                if (data.OnDone != null)
                    data.OnDone();
            }
        }
    }

    #endregion

    #region Animations

    /// <summary>
    /// Moves the object to position over duration frames.
    /// </summary>
    public AnimationData StartAnimation(GameObject target, Vector3 position, float duration)
    {
        return StartAnimation(target, position, target.transform.localScale, target.transform.rotation, duration, AnimationType.EaseIO, null);
    }

    /// <summary>
    /// Moves, scales and rotates the object to the given position, local scale and rotation over
    /// duration frames, then calls onDone.
    /// </summary>
    public AnimationData StartAnimation(GameObject target, Vector3 position, Vector3 scale, Quaternion rotation, float duration, AnimationType type, Util.GenericCallback onDone)
    {
        DebugManager.Print("AnimationManager::StartAnimation()", target, position, duration, type);

        AnimationData data = new AnimationData();
        data.IsObjectAnimation = true;
        data.Target = target;
        data.StartPosition = target.transform.position;
        data.EndPosition = position;
        data.StartScale = target.transform.localScale;
        data.EndScale = scale;
        data.StartRotation = target.transform.rotation;
        data.EndRotation = rotation;
        data.Duration = duration;
        data.Type = type;
        data.OnDone = onDone;

        m_arrAnimations.Add(data);
        return data;
    }

    /// <summary>
    /// Animates a GUI rectangle from "from" to (toPos.x, toPos.y, toSize.x, toSize.y) and an
    /// opacity from fromOpacity to toOpacity over duration frames, then calls onDone. Read the
    /// current values from the returned data's Rectangle and Opacity.
    /// </summary>
    public AnimationData StartAnimation(Rect from, Vector3 toPos, Vector3 toSize, float fromOpacity, float toOpacity, float duration, AnimationType type, Util.GenericCallback onDone)
    {
        DebugManager.Print("AnimationManager::StartAnimation()", from, toPos, toSize, duration, type);

        AnimationData data = new AnimationData();
        data.IsObjectAnimation = false;
        data.StartRectangle = from;
        data.EndRectangle = new Rect(toPos.x, toPos.y, toSize.x, toSize.y);
        data.StartOpacity = fromOpacity;
        data.EndOpacity = toOpacity;
        data.Rectangle = from;
        data.Opacity = fromOpacity;
        data.Duration = duration;
        data.Type = type;
        data.OnDone = onDone;

        m_arrAnimations.Add(data);
        return data;
    }

    /// <summary>
    /// Stops a tween (null is ignored). With complete, it jumps to its end values and calls its
    /// onDone; without, it stays where it is and onDone is not called.
    /// </summary>
    public void StopAnimation(AnimationData data, bool complete)
    {
        DebugManager.Print("AnimationManager::StopAnimation()", data, complete);

        if (data == null || !m_arrAnimations.Remove(data))
            return;

        data.Stopped = true;

        if (complete)
        {
            data.Timer = data.Duration;
            Apply(data);

            if (data.OnDone != null)
                data.OnDone();
        }
    }

    /// <summary>
    /// Coroutine fading a TextMesh's alpha from "from" to "to" (over one second).
    /// </summary>
    public IEnumerator FadeTextMesh(TextMesh textMesh, float from, float to)
    {
        DebugManager.Print("AnimationManager::FadeTextMesh()", from, to);

        float fTimer = 0f;

        while (true)
        {
            Color color = textMesh.color;
            color.a = Tween(fTimer, from, to - from, m_fFadeDuration, AnimationType.Linear);
            textMesh.color = color;

            if (fTimer >= m_fFadeDuration)
                yield break;

            yield return null;

            fTimer = Mathf.Min(fTimer + Time.deltaTime * FRAMES_PER_SECOND, m_fFadeDuration);
        }
    }

    // Sets the tween's values for its current Timer.
    private void Apply(AnimationData data)
    {
        float fProgress = Tween(data.Timer, 0f, 1f, data.Duration, data.Type);

        if (data.IsObjectAnimation)
        {
            Transform objTransform = data.Target.transform;
            objTransform.position = data.StartPosition + (data.EndPosition - data.StartPosition) * fProgress;
            objTransform.localScale = data.StartScale + (data.EndScale - data.StartScale) * fProgress;
            objTransform.rotation = Quaternion.Slerp(data.StartRotation, data.EndRotation, fProgress);
        }
        else
        {
            Rect from = data.StartRectangle;
            Rect to = data.EndRectangle;
            data.Rectangle = new Rect(from.x + (to.x - from.x) * fProgress,
                                      from.y + (to.y - from.y) * fProgress,
                                      from.width + (to.width - from.width) * fProgress,
                                      from.height + (to.height - from.height) * fProgress);
            data.Opacity = data.StartOpacity + (data.EndOpacity - data.StartOpacity) * fProgress;
        }
    }

    #endregion

    #region Easing

    /// <summary>
    /// Eased value at time t (clamped to [0, duration]) of a change from start to start + change.
    /// </summary>
    public static float Tween(float t, float start, float change, float duration, AnimationType type)
    {
        if (duration <= 0f)
            return start + change;

        t = Mathf.Clamp(t, 0f, duration);

        switch (type)
        {
            case AnimationType.EaseIO:
                return Util.EaseInOut(t, start, change, duration);

            case AnimationType.EaseO:
                t /= duration;
                return -change * t * (t - 2f) + start;

            case AnimationType.ElasticEaseIO:
            {
                if (t == 0f)
                    return start;

                t /= duration / 2f;
                if (t == 2f)
                    return start + change;

                float p = duration * (0.3f * 1.5f);
                float s = p / 4f;

                t -= 1f;
                if (t < 0f)
                    return -0.5f * (change * Mathf.Pow(2f, 10f * t) * Mathf.Sin((t * duration - s) * (2f * Mathf.PI) / p)) + start;

                return change * Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * duration - s) * (2f * Mathf.PI) / p) * 0.5f + change + start;
            }

            case AnimationType.Linear:
            default:
                return change * t / duration + start;
        }
    }

    #endregion
}
