/*
 * Builds a catalogue of playable characters from the "playermodels" XML resource and keeps their
 * sprites loaded only while they are needed. Init reads each child of the root element into a
 * PlayerData keyed by its name attribute, and keeps a parallel name list whose order defines the
 * integer ids used elsewhere. LoadPlayerData and UnloadPlayerData then swap each character's
 * sprites in and out through SpriteManager. The GetPlayerModel overloads clone PlayerModelTemplate
 * and hand it one entry's data. The selected index persists through StorageManager between
 * sessions.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class PlayerManager : MonoBehaviour
{
    // Singleton
    private static PlayerManager s_objInstance;

    // Storage Tags
    public const string SELECTED_PLAYER_TAG = "SELECTED_PLAYER_TAG";

    // Player Models Template
    public PlayerModel PlayerModelTemplate;

    // Player Data
    Dictionary<string, PlayerData> m_arrPlayerModels;
    /// <summary>
    /// Names in XML order; an id is an index into this list, which is then used as the key into
    /// m_arrPlayerModels.
    /// </summary>
    List<string> m_arrPlayerNames;

    // Stored Values
    int m_nSelectedPlayerIndex;
    /// <summary>
    /// Set only by SelectPlayer, so it stays null after Init even when a stored index was restored.
    /// </summary>
    string m_sSelectedPlayerName;

    public static PlayerManager GetInstance()
    {
        return s_objInstance;
    }

    /// <summary>
    /// A second instance removes only this component, not its GameObject, and the first instance
    /// stays the one GetInstance returns.
    /// </summary>
    public void Awake()
    {
        DebugManager.Print("PlayerManager::Awake()");

        if (s_objInstance != null)
        {
            DestroyImmediate(this);
            return;
        }
        s_objInstance = this;
    }

    // Use this for initialization
    public void Start()
    {
        Init();
    }

    /// <summary>
    /// Called from Start, so the lookups below are empty until Start has run; calling it again
    /// rebuilds both collections from the XML.
    /// </summary>
    public void Init()
    {
        DebugManager.Print("PlayerManager::Init()");

        m_arrPlayerModels = new Dictionary<string, PlayerData>();
        m_arrPlayerNames = new List<string>();

        // Falls back to the first player when nothing has been stored yet.
        m_nSelectedPlayerIndex = StorageManager.GetInt(PlayerManager.SELECTED_PLAYER_TAG, 0);

        XmlDocument xmlData = new XmlDocument();
        xmlData.LoadXml(Resources.Load<TextAsset>("playermodels").text);

        // Shared placeholder for every slot so LoadPlayerData can assign by index instead of
        // appending.
        Sprite dummySprite = new Sprite();

        foreach (XmlNode player in xmlData.ChildNodes[0].ChildNodes)
        {
            PlayerData playerData = new PlayerData();
            playerData.Name = player.Attributes["name"].Value;
            playerData.Speed = float.Parse(player.Attributes["speed"].Value);

            try
            {
                // Adds eight entries, indices 0 to 7, which matches the eight frames
                // LoadPlayerData fills.
                for (int i = 0; i <= 7; i++)
                {
                    playerData.Sprites.Add(dummySprite);
                }
            }
            catch (Exception e)
            {
                DebugManager.Print("PlayerManager::Init() " + e.StackTrace);
            }

            // Dictionary.Add throws on a repeated name, so player names in the XML must be unique.
            m_arrPlayerModels.Add(playerData.Name, playerData);
            m_arrPlayerNames.Add(playerData.Name);
        }
    }

    /// <summary>
    /// Issues one async sprite request per asset and counts them. Each completion decrements the
    /// counter and fires onPlayerDataLoaded once the count reaches zero. playerData.Sprites must
    /// already hold eight entries.
    /// </summary>
    public void LoadPlayerData(PlayerData playerData, Action onPlayerDataLoaded, bool limitedLoad = false)
    {
        int spriteCounter = 0;
        Action onSpriteLoaded = () =>
        {
            if (spriteCounter <= 0 && onPlayerDataLoaded != null)
            {
                onPlayerDataLoaded();
            }
        };

        // With limitedLoad, the loop returns after requesting frame 1, so the counter is 1 and the
        // callback fires when that single sprite arrives.
        for (int spriteIndex = 1; spriteIndex <= 8; spriteIndex++)
        {
            ++spriteCounter;

            int thisIndex = spriteIndex;
            // The index never exceeds 8, so it is always zero-padded: index 3 on a player named X
            // gives "Characters/X/03".
            string spritePath = "Characters/" + playerData.Name + (spriteIndex > 9 ? "/" : "/0") + spriteIndex;

            SpriteManager.GetInstance().LoadSprite(spritePath, () =>
            {
                --spriteCounter;

                playerData.Sprites[thisIndex - 1] = SpriteManager.GetInstance().GetSprite(spritePath);
                onSpriteLoaded();
            });

            if (limitedLoad)
            {
                return;
            }
        }

        // The counter is raised before each request, so a completion cannot see zero while later
        // requests are still pending.
        ++spriteCounter;

        string losePath = "Characters/" + playerData.Name + "/Lose";

        SpriteManager.GetInstance().LoadSprite(losePath, () =>
        {
            --spriteCounter;

            playerData.Lose = SpriteManager.GetInstance().GetSprite(losePath);
            onSpriteLoaded();
        });

        ++spriteCounter;

        string winPath = "Characters/" + playerData.Name + "/Win";

        SpriteManager.GetInstance().LoadSprite(winPath, () =>
        {
            --spriteCounter;

            playerData.Win = SpriteManager.GetInstance().GetSprite(winPath);
            onSpriteLoaded();
        });

        ++spriteCounter;
        string stunnedPath = "Characters/" + playerData.Name + "/Lose";

        SpriteManager.GetInstance().LoadSprite(stunnedPath, () =>
        {
            --spriteCounter;

            playerData.Stunned = SpriteManager.GetInstance().GetSprite(stunnedPath);
            onSpriteLoaded();
        });
    }

    /// <summary>
    /// Releases the eight frames and the three state sprites, then resets the slots to placeholders
    /// so a later LoadPlayerData can index into them again.
    /// </summary>
    public void UnloadPlayerData(PlayerData playerData)
    {
        if (playerData == null || playerData.Sprites == null)
        {
            return;
        }

        Sprite nullSprite = new Sprite();

        for (int spriteIndex = 1; spriteIndex <= 8; spriteIndex++)
        {
            SpriteManager.GetInstance().UnloadSprite(playerData.Sprites[spriteIndex - 1]);
        }

        // A new eight-entry list keeps the length LoadPlayerData depends on.
        playerData.Sprites = new List<Sprite>();

        for(int i = 0; i <= 7; i++)
        {
            playerData.Sprites.Add(nullSprite);
        }

        // Lose
        SpriteManager.GetInstance().UnloadSprite(playerData.Lose);

        // Win
        SpriteManager.GetInstance().UnloadSprite(playerData.Win);

        // Stunned
        SpriteManager.GetInstance().UnloadSprite(playerData.Stunned);

        playerData.Lose = playerData.Win = playerData.Stunned = nullSprite;

        // Lets Unity free assets that are no longer referenced after the unloads above.
        Resources.UnloadUnusedAssets();
    }

    public int GetPlayerCount()
    {
        return m_arrPlayerNames.Count;
    }

    public int GetSelectedPlayerId()
    {
        return m_nSelectedPlayerIndex;
    }

    public int GetRandomPlayerId()
    {
        // Unity's integer Range excludes the upper bound, giving 0 to Count - 1.
        return UnityEngine.Random.Range(0, m_arrPlayerModels.Count);
    }

    public void SelectPlayer(int id)
    {
        m_nSelectedPlayerIndex = id;
        m_sSelectedPlayerName = m_arrPlayerNames[id];

        // Persisted so Init restores this choice on the next run.
        StorageManager.SetInt(PlayerManager.SELECTED_PLAYER_TAG, m_nSelectedPlayerIndex);
    }

    public PlayerModel GetSelectedPlayerModel()
    {
        return GetPlayerModel(m_nSelectedPlayerIndex);
    }

    public PlayerModel GetPlayerModel(int id, bool limitedLoad = false)
    {
        return GetPlayerModel(m_arrPlayerNames[id], limitedLoad);
    }

    public PlayerModel GetPlayerModel(string name, bool limitedLoad = false)
    {
        // Each call creates a new clone of the template, and the caller owns it.
        PlayerModel playerModel = Instantiate(PlayerModelTemplate);
        playerModel.SetData(m_arrPlayerModels[name], limitedLoad);
        return playerModel;
    }

    public PlayerModel GetRandomPlayerModel()
    {
        PlayerModel playerModel = Instantiate(PlayerModelTemplate);
        List<string> playerNames = m_arrPlayerModels.Keys.ToList<string>();
        string name = playerNames[UnityEngine.Random.Range(0, playerNames.Count)];

        // Redraws until the name differs from the one recorded by SelectPlayer; before any
        // selection that field is null, so the first draw is kept.
        while (name == m_sSelectedPlayerName)
        {
            name = playerNames[UnityEngine.Random.Range(0, playerNames.Count)];
        }

        playerModel.SetData(m_arrPlayerModels[name], false);
        return playerModel;
    }

    public class PlayerData
    {
        public string Name;
        public float Speed;
        public List<Sprite> Sprites = new List<Sprite>();
        public Sprite Stunned, Win, Lose;

        public override string ToString()
        {
            return "Name: " + Name + ", Speed: " + Speed;
        }
    }
}
