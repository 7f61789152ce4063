using UnityEngine;

/// <summary>
/// The daily quests panel of the hat select screen: a text and a checkmark per quest and the
/// reward button, which HatSelectScreen shows coloured once every quest is done. The reward itself
/// is collected through the collider named CollectButton under this panel.
/// </summary>
public class QuestHolder : MonoBehaviour
{
    public TextMesh[] QuestTexts;
    public GameObject[] Checkmarks;
    public QuestButton Button;
}
