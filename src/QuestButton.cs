using UnityEngine;

/// <summary>
/// The reward button of the quests panel (QuestHolder): HatSelectScreen sets Renderer to
/// ImageSprite when all quests are done and to ImageSpriteGray otherwise.
/// </summary>
public class QuestButton : MonoBehaviour
{
    public SpriteRenderer Renderer;
    public Sprite ImageSprite;
    public Sprite ImageSpriteGray;
}
