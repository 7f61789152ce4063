/*
 * Keeps a single persistent manager that maps minigame ids to data loaded from the "minigames" XML
 * resource and creates minigame objects on request. Awake registers the table of class names to
 * types, then loads the XML. GetNew looks up an id's data, creates the type named by its CLASS
 * attribute and attaches the data to it.
 */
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

        // The first instance becomes the singleton and survives scene loads; any later one
        // destroys this component.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this);
        }
        else
        {
            DestroyImmediate(this);
        }

        // Each CLASS value in the XML must be one of these keys.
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


    /// <summary>
    /// Returns null for an unknown id. An id whose CLASS is not registered makes the dictionary
    /// lookup throw KeyNotFoundException. The type is built with its public parameterless
    /// constructor.
    /// </summary>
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
        // With no resolver, external DTDs and entities are not fetched.
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(text.text);

        // Only children named "minigame" under the document's first node are read; other nodes are
        // skipped.
        foreach (XmlNode minigameNode in xmlDoc.ChildNodes[0].ChildNodes)
        {
            if (minigameNode.Name == "minigame")
            {
                BaseMinigame.MinigameData data = new BaseMinigame.MinigameData();

                // Missing attributes keep the data's defaults. A non-numeric REWARD_COUNT makes
                // int.Parse throw, and a repeated ID makes Add throw ArgumentException.
                if (minigameNode.Attributes["ID"] != null) data.Id = minigameNode.Attributes["ID"].Value;
                if (minigameNode.Attributes["CLASS"] != null) data.Class = minigameNode.Attributes["CLASS"].Value;
                if (minigameNode.Attributes["DIFFICULTY"] != null) data.Difficulty = minigameNode.Attributes["DIFFICULTY"].Value;
                if (minigameNode.Attributes["PARAM"] != null) data.Param = minigameNode.Attributes["PARAM"].Value;
                if (minigameNode.Attributes["REWARD"] != null) data.Reward = minigameNode.Attributes["REWARD"].Value;
                if (minigameNode.Attributes["REWARD_COUNT"] != null) data.Reward_Count = int.Parse(minigameNode.Attributes["REWARD_COUNT"].Value);

                m_arrMinigames.Add(data.Id, data);
            }
        }
    }
}
