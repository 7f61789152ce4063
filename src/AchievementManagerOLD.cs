/*
 * Runs an older in-house achievement system. Achievement definitions are downloaded as JSON along
 * with a zip of textures, and completion is measured against named integer counters. Both are kept
 * in PlayerPrefs and mirrored to the platform social service when the local user is authenticated.
 * Track updates a counter and triggers each uncompleted achievement whose threshold it reaches.
 * TriggerAchievement pays the reward, saves and reports, or queues the achievement while a popup
 * is open so Update can retry it. AchievementScreenCallback starts the download on demand, and
 * RequestAchievementsCallback builds the list and calls SyncAchievements to merge local and server
 * state.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections;
using System.Collections.Generic;

using SimpleJSON;

public class AchievementManagerOLD : MonoBehaviour
{
    private static AchievementManagerOLD instance;

    /// <summary>
    /// While this is true, Track ignores every call. It is set around coin payouts and by
    /// SuspendAchievements.
    /// </summary>
    private bool m_bSuspendAchievements;
    private bool m_bLoaded;
    private bool m_bLoadingInProgress;

    /// <summary>
    /// Holds the target name from DelayedTrack for the parameterless Track that Invoke calls five
    /// seconds later.
    /// </summary>
    private string m_strDelayedTarget;
    /// <summary>
    /// Keeps one counter per target name, and an achievement completes once its target's counter
    /// reaches its Value. Counters are saved under AC_ plus the target name.
    /// </summary>
    private Dictionary<string,int> m_arrTargets;
    private Dictionary<string,Texture2D> m_arrStoredTextures;

    private IAchievement[] m_arrServerAchievements;
    /// <summary>
    /// Holds achievements whose trigger was deferred because a popup was showing. Update drains
    /// them one per frame.
    /// </summary>
    private List<AchievementDataOld> m_arrQueuedAchievements;
    private List<AchievementDataOld> m_arrAchievements;

    //// ENUM ////

    public enum TargetType
    {
        IfLarger,
        IfSmaller,
        Overwrite,
        Increment
    };

    public static AchievementManagerOLD GetInstance()
    {
        return instance;
    }

    //// UNITY ////

    void Start()
    {
        DebugManager.Print("AchievementManager::Start()");

        // A second instance removes only its own component and returns before its lists are
        // created. The null check in OnDestroy keeps it from saving in that case.
        if(instance != null)
        {
            DestroyImmediate(this);
            return;
        }

        instance = this;
        DontDestroyOnLoad(this);

        m_arrTargets = new Dictionary<string, int>();
        m_arrStoredTextures = new Dictionary<string, Texture2D>();
        m_arrAchievements = new List<AchievementDataOld>();
        m_arrQueuedAchievements = new List<AchievementDataOld>();
    }

    //// COROUTINE ////

    void RequestAchievementsCallback(WWW webRequest, Util.GenericCallback callback)
    {
        DebugManager.Print("AchievementManager::RequestAchievementsCallback()",webRequest);

        // catch empty returns; a later request fetches again
        if(webRequest == null)
        {
            m_bLoadingInProgress = false;
            return;
        }

        // The response must be a JSON array. Each element becomes one achievement with its counter
        // name (target), threshold (value), reward and platform id.
        string jsonString = webRequest.text;
        JSONNode root = JSON.Parse(jsonString);
        foreach(JSONNode child in root.AsArray)
        {
            string target = child["target"].Value;
            int value = child["value"].AsInt;
            string sku = child["sku"].Value;
            string name = child["name"].Value;
            string desc = child["description"].Value;
            string googlePlayId = child["googlePlayId"].Value;
            string img = child["image"].Value;
            int reward = child["reward"].AsInt;

            AchievementDataOld data = new AchievementDataOld(sku, name, desc, target, value);
            data.Completed = false;
            data.Reward = reward;
            data.GooglePlayId = googlePlayId;

            // loaded and stored texture?
            if(img != string.Empty && m_arrStoredTextures.ContainsKey(img+".png"))
            {
                Texture2D tex = m_arrStoredTextures[img+".png"];
                // The sprite covers the whole texture, with its pivot at the center.
                data.Sprite = Sprite.Create(tex, new Rect(0.0f,0.0f,tex.width,tex.height), Vector2.one * 0.5f);
            }

            m_arrAchievements.Add(data);
        }

        // The list is marked loaded before syncing so that the server callback inside
        // SyncAchievements can go on to SyncServerAchievements.
        m_bLoaded = true;
        SyncAchievements(callback);
    }

    IEnumerator LaunchAfterLoad()
    {
        // Waits frame by frame until SyncAchievements or an empty response clears the loading
        // flag, then opens the carousel.
        while(m_bLoadingInProgress)
            yield return null;

        ScreenManager.GetInstance().Go("AchievementCarousel");
    }

    //// METHODS ////

    public bool IsLoaded()
    {
        return m_bLoaded;
    }

    public void SyncAchievements(Util.GenericCallback callback)
    {
        DebugManager.Print("AchievementManager::SyncAchievements()");

        // sync locally
        foreach(AchievementDataOld data in m_arrAchievements)
        {
            // Completion is read from the key for the sku and the counter from the key for the
            // target name, both defaulting to 0.
            int aCompleted = PlayerPrefs.GetInt("AC_"+data.Sku,0);
            data.Completed = aCompleted > 0;

            int aTarget = PlayerPrefs.GetInt("AC_"+data.Target,0);

            // A counter already in memory, such as one raised by Track before loading finished, is
            // kept instead of the stored value.
            if(!m_arrTargets.ContainsKey(data.Target))
            {
                m_arrTargets.Add(data.Target,aTarget);
            }
        }

        // authenticate, still do not sync, local must load first
        if(Social.localUser.authenticated)
        {
            // The server list arrives in a callback. It is merged only once local data is loaded,
            // because SyncServerAchievements works on m_arrAchievements.
            Social.LoadAchievements( (IAchievement[] achievements) => {

                m_arrServerAchievements = achievements;

                if(m_bLoaded)
                {
                    SyncServerAchievements();
                }
            });
        }

        // sync done
        if(callback != null)
            callback();

        // Clearing the flag ends the wait in LaunchAfterLoad.
        m_bLoadingInProgress=false;
    }

    void SyncServerAchievements()
    {
        DebugManager.Print("AchievementManager::SyncServerAchievements()");

        foreach(AchievementDataOld data in m_arrAchievements)
        {
            bool completedOnServer = false;
            // A local achievement counts as completed on the server when any completed server
            // entry has its platform id. Server completion also sets the local flag.
            foreach(IAchievement achievement in m_arrServerAchievements)
            {
                DebugManager.Print("AchievementManager::Achievement "+achievement.id +" "+ achievement.completed);

                if(achievement.completed && data.GooglePlayId == achievement.id)
                {
                    data.Completed = true;
                    completedOnServer = true;
                }
            }

            // local and not server
            if(data.Completed && !completedOnServer)
            {
                // The achievement is completed only locally, so full progress is pushed to the
                // server with no completion callback.
                Social.ReportProgress(data.GooglePlayId,100.0,null);
            }
        }

        // save memory
        m_arrServerAchievements = null;
    }

    public void SaveAchievements()
    {
        DebugManager.Print("AchievementManager::SaveAchievements()");

        // Completion flags are only written as 1, so this method never clears a stored completion.
        foreach(AchievementDataOld data in m_arrAchievements)
        {
            // save locally
            if(data.Completed)
                PlayerPrefs.SetInt("AC_"+data.Sku,1);

            // Each achievement's target is expected in m_arrTargets, which SyncAchievements
            // ensures. A counter shared by several achievements is written once per achievement.
            PlayerPrefs.SetInt("AC_"+data.Target,m_arrTargets[data.Target]);
            DebugManager.Print("AchievementManager::Write() " + data.Sku + " " + data.Completed + " " + m_arrTargets[data.Target]);
        }

        // save
        PlayerPrefs.Save();
    }

    public void OnDestroy()
    {
        DebugManager.Print("AchievementManager::OnDestroy()");
        // Skipped on a duplicate instance whose lists were never created.
        if(m_arrAchievements != null)
            SaveAchievements();
    }

    public void NewGame()
    {
        DebugManager.Print("AchievementManager::NewGame()");
    }

    public AchievementDataOld[] GetAchievements()
    {
        DebugManager.Print("AchievementManager::GetAchievements()",m_arrAchievements.Count);
        // Progress is refreshed from the shared counter before the copy, so all achievements on
        // one target show the same value. Untracked targets show 0.
        foreach(AchievementDataOld data in m_arrAchievements)
        {
            // complete
            data.Progress = 0;
            if(m_arrTargets.ContainsKey(data.Target))
            {
                data.Progress = m_arrTargets[data.Target];
            }
        }

        return m_arrAchievements.ToArray();
    }

    public int Get(string target)
    {
        if(m_arrTargets.ContainsKey(target))
        {
            return m_arrTargets[target];
        }

        // -1 marks a target that has no counter yet.
        return -1;
    }

    public void DelayedTrack(string target)
    {
        DebugManager.Print("AchievementManager::DelayedTrack()",target);
        m_strDelayedTarget = target;
        // Invoke calls the parameterless Track by name. A second DelayedTrack within five seconds
        // replaces the stored target, so both pending calls use the newer one.
        Invoke("Track",5.0f);
    }

    private void Track()
    {
        // Sets the delayed target's counter to exactly 1, since it uses Overwrite.
        Track(m_strDelayedTarget,1,TargetType.Overwrite);
    }

    public void Track(string target, int value, TargetType targetType)
    {
        DebugManager.Print("AchievementManager::Track()",target,value,targetType);

        // ignore concurrent achievments being tracked while showing popup
        if(m_bSuspendAchievements)
            return;

        // calculate target
        if(m_arrTargets.ContainsKey(target))
        {
            // With a counter at 3, Increment by 2 gives 5, IfLarger 5 gives 5, IfLarger 2 keeps 3,
            // IfSmaller 2 gives 2, and Overwrite 7 gives 7.
            switch(targetType)
            {
            case TargetType.Increment:
                m_arrTargets[target] += value;
                break;

            case TargetType.IfLarger:
                if(value >= m_arrTargets[target])
                    m_arrTargets[target] = value;
                break;

            case TargetType.IfSmaller:
                if(value <= m_arrTargets[target])
                    m_arrTargets[target] = value;
                break;

            case TargetType.Overwrite:
                m_arrTargets[target] = value;
                break;
            }
        }
        else
        {
            // A target's first value is stored as is, whatever the TargetType.
            m_arrTargets.Add(target,value);
        }

        // trigger completed achievement
        foreach(AchievementDataOld data in m_arrAchievements)
        {
            // Every uncompleted achievement on this target whose threshold is reached triggers.
            // With thresholds 10 and 20 and a counter of 12, only the first one does.
            if(data.Target == target && data.Value <= m_arrTargets[target] && !data.Completed)
            {
                TriggerAchievement(data);
            }
        }
    }

    //// INTERNAL ////

    void Update()
    {
        // queing
        if(m_arrQueuedAchievements.Count > 0 && !PopupManager.GetInstance().IsShowing())
        {
            // Takes the most recently queued entry first and handles at most one per frame.
            // Entries completed in the meantime are dropped.
            AchievementDataOld ad = m_arrQueuedAchievements[m_arrQueuedAchievements.Count-1];
            m_arrQueuedAchievements.Remove(ad);

            if(!ad.Completed)
                TriggerAchievement(ad);
        }
    }

    public void SuspendAchievements(bool suspend)
    {
        DebugManager.Print("AchievementManager::SuspendAchievements()",m_bSuspendAchievements,suspend);
        m_bSuspendAchievements = suspend;
    }

    private void TriggerAchievement(AchievementDataOld a)
    {
        DebugManager.Print("AchievementManager::TriggerAchievement()",a);

        // caching popup?
        if(!PopupManager.GetInstance().IsShowing())
        {
            // Any Track call made while the reward is added returns early because of this flag.
            m_bSuspendAchievements = true;
            UserManager.AddCoins(a.Reward);
            m_bSuspendAchievements = false;

            a.Completed=true;
            // Completion and all counters are written to PlayerPrefs at once rather than waiting
            // for OnDestroy.
            SaveAchievements();

            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Achievement,new string[]{"Completed", a.Sku});

            // this achievement is local and would not report completed by itself
            if(Social.localUser.authenticated)
            {
                // Only the first uncompleted achievement that shares this target gets the 0
                // report, with no completion callback.
                foreach(AchievementDataOld data in m_arrAchievements)
                {
                    if(!data.Completed && data.Target == a.Target)
                    {
                        Social.ReportProgress(data.GooglePlayId,0.0,null);
                        break;
                    }
                }
            }

            // report current to server
            if(Social.localUser.authenticated)
            {
                Social.ReportProgress(a.GooglePlayId,100.0,(bool success) => { });
            }
        }
        else
        {
            // A popup is showing, so the achievement is queued and Update retries it after the
            // popup closes.
            m_arrQueuedAchievements.Add(a);
        }
    }

    public static void AchievementScreenCallback()
    {
        DebugManager.Print("AchievementManager::AchievementScreenCallback()");

        // Nothing opens when the connection check fails.
        if(!ConnectionManager.CheckConnectionWithPopup())
            return;

        // authenticated showUI or have used alternative source
        if(Social.localUser.authenticated)
        {
            // Authenticated users get the platform UI. Otherwise the in-house carousel is used,
            // unless the skin variable InhouseAchievements equals disabled.
            Social.ShowAchievementsUI();
        }
        else if(!SkinManager.HasVar("InhouseAchievements") || SkinManager.GetVar("InhouseAchievements") != "disabled")
        {
            // already loaded?
            if(instance.IsLoaded())
            {
                // Both the loaded and the loading cases open the carousel at once, without
                // starting another download.
                ScreenManager.GetInstance().Go("AchievementCarousel");
            }
            // loading already in progress?
            else if(instance.m_bLoadingInProgress)
            {
                ScreenManager.GetInstance().Go("AchievementCarousel");
            }
            else
            {
                // fetch from REMOTE
                instance.m_bLoadingInProgress = true;

                // first, load texture package container
                instance.m_arrStoredTextures.Clear();
                // Textures are fetched first, and the achievement list is requested only in their
                // completion callback, so RequestAchievementsCallback can find sprites in
                // m_arrStoredTextures. The carousel opens before the list arrives.
                ConnectionManager.GetInstance().GetTexturesFromZip("https://content.example/config/pathfinder/achievements/achievements.zip",instance.m_arrStoredTextures,delegate () {

                    // then, download the list of achievements
                    ConnectionManager.GetInstance().GetFile("https://content.example/config/pathfinder/getachievements.php",new ConnectionManager.DownloadReturnCallback(instance.RequestAchievementsCallback),null);

                    // lauch and remove load screen.
                    ScreenManager.GetInstance().Go("AchievementCarousel");
                });
            }
        }
    }
}
