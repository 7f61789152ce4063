/*
 * A cloud that picks a random sprite on Start. After StartMoving, it drifts right by a fixed step
 * each frame and destroys itself past x 20.
 */
using UnityEngine;

public class Cloud : MonoBehaviour
{
  private SpriteRenderer m_renderer;
  private bool m_bIsMoving;
  private float m_fSpeed;

  public Sprite[] Sprites;

  // Use this for initialization
  void Start()
  {
    this.m_renderer = GetComponent<SpriteRenderer>();

    m_renderer.sprite = Sprites[Random.Range(0, Sprites.Length)];
  }

  // Update is called once per frame
  void Update()
  {
    if (m_bIsMoving)
    {
      this.transform.position += new Vector3(m_fSpeed, 0.0f, 0.0f);

      if (this.transform.position.x > 20.0f)
      {
        Destroy(this.gameObject);
      }
    }
  }

  public void StartMoving(float speed)
  {
    m_bIsMoving = true;
    m_fSpeed = speed;

    // Scale grows with height. At y 6, the range 0.594–0.99 is doubled to 1.188–1.98, with z scale
    // left at 0.
    float scale = Random.Range(0.3f * this.transform.position.y * 0.33f, 0.5f * this.transform.position.y * 0.33f);
    this.transform.localScale = new Vector3(scale, scale, 0.0f) * 2.0f;
  }
}
