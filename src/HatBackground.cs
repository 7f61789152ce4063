/*
 * Background sprite for a hat slot. SetRarity loads selected and unselected sprites named after
 * the rarity and shows the unselected one; SetSprite swaps between them.
 */
using UnityEngine;

public class HatBackground : MonoBehaviour
{
	private Sprite m_spriteSelected;

	private Sprite m_spriteUnselected;

	public GameObject NewBanner;

	private SpriteRenderer m_spriteRenderer;

	private void Awake()
	{
	}

	public void SetRarity(HatManager.HatRarity rarity)
	{
		m_spriteSelected = Resources.Load<Sprite>("ui/hat_background_selected_" + rarity);
		m_spriteUnselected = Resources.Load<Sprite>("ui/hat_background_unselected_" + rarity);
		m_spriteRenderer = GetComponent<SpriteRenderer>();
		m_spriteRenderer.sprite = m_spriteUnselected;
	}

	public void SetSprite(bool selected)
	{
		// If SetSprite runs before SetRarity, the renderer is fetched here but both sprites are
		// still null, so it ends up showing no sprite.
		if (m_spriteRenderer == null)
		{
			m_spriteRenderer = GetComponent<SpriteRenderer>();
			m_spriteRenderer.sprite = m_spriteUnselected;
		}
		if (selected)
		{
			m_spriteRenderer.sprite = m_spriteSelected;
		}
		else
		{
			m_spriteRenderer.sprite = m_spriteUnselected;
		}
	}

	private void Update()
	{
	}
}
