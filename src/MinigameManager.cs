using System.Collections.Generic;
using System.Xml;
using UnityEngine;


public class MinigameManager : MonoBehaviour
{
    private static MinigameManager instance = null;

    private Dictionary<string, System.Type> m_arrMinigameTypes;
    private Dictionary<string, BaseMinigame.MinigameData> m_arrMinigames;


    public void Awake()
    {
        DebugManager.Print("MinigameManager::Awake()");

        if (instance == null)
        {
            instance = this as MinigameManager;
            DontDestroyOnLoad(this);
        }
        else
        {
            DestroyImmediate(this);
        }

        m_arrMinigameTypes = new Dictionary<string, System.Type>();
        m_arrMinigameTypes.Add("base", typeof(BaseMinigame));
        m_arrMinigameTypes.Add("circuit", typeof(CircuitMinigame));
        m_arrMinigameTypes.Add("maze", typeof(MazeMinigame));

        m_arrMinigames = new Dictionary<string, BaseMinigame.MinigameData>();
        LoadXml();
    }


    public static MinigameManager GetInstance()
    {
        return instance;
    }


    public BaseMinigame GetNew(string minigameId)
    {
        if (m_arrMinigames.ContainsKey(minigameId))
        {
            BaseMinigame.MinigameData data = m_arrMinigames[minigameId];
            System.Type t = m_arrMinigameTypes[data.Class];
            BaseMinigame game = System.Activator.CreateInstance(t) as BaseMinigame;
            game.Data = data;
            return game;
        }

        return null;        /// Error: No such type.
    }


    public void LoadXml()
    {
        TextAsset text = Resources.Load("minigames", typeof(TextAsset)) as TextAsset;
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(text.text);

        foreach (XmlNode root in xmlDoc.ChildNodes[0].ChildNodes)
        {
            if (root.Name == "minigame")
            {
                BaseMinigame.MinigameData data = new BaseMinigame.MinigameData();

                if (root.Attributes["ID"] != null) data.Id = root.Attributes["ID"].Value;
                if (root.Attributes["CLASS"] != null) data.Class = root.Attributes["CLASS"].Value;
                if (root.Attributes["DIFFICULTY"] != null) data.Difficulty = root.Attributes["DIFFICULTY"].Value;
                if (root.Attributes["PARAM"] != null) data.Param = root.Attributes["PARAM"].Value;
                if (root.Attributes["REWARD"] != null) data.Reward = root.Attributes["REWARD"].Value;
                if (root.Attributes["REWARD_COUNT"] != null) data.Reward_Count = int.Parse(root.Attributes["REWARD_COUNT"].Value);

                m_arrMinigames.Add(data.Id, data);
            }
        }
    }
}
