/*
 * A spinning projectile that moves in a straight line each frame and removes itself, with a sound
 * and an effect, once it gets farther from its spawn point than a range set by m_nRodLevel.
 */
using UnityEngine;

public class Projectile : MonoBehaviour 
{
    public static int BASE_ID = 0;

    #region PUBLIC VARIABLES

    public Vector3 Direction;

    public GameObject DestroyEffect;

    public bool EnemyProjectile;
    
    #endregion

    #region PRIVATE VARIABLES

    private bool m_bTriggered;
    private int m_nRodLevel = 1;
    private Vector3 m_vecSpawnPosition;

    #endregion

    #region MONOBEHAVIOUR METHODS

    /// <summary>
    /// Raises the awake event.
    /// </summary>
    public void Awake()
    {
        DebugManager.Print("Projectile::Awake()");
        // A static counter gives each projectile its own name: PROJ0, PROJ1 and so on.
        name = "PROJ" + (BASE_ID++);

        m_vecSpawnPosition = transform.position;
    }
    
	// Update is called once per frame
	public void Update () 
    {
	    // The step is per frame, not per second, so speed follows the frame rate.
	    gameObject.transform.position += Direction * 0.1f;

	    Vector3 euler = transform.rotation.eulerAngles;
        gameObject.transform.rotation = Quaternion.Euler(euler.x + 2, euler.y, euler.z + 2);

        // The range is 8 units per rod level for enemy projectiles and 2 for others; at level 3
        // that is 24 or 6 units from spawn.
        if(Vector3.Distance(transform.position,m_vecSpawnPosition) > (EnemyProjectile ? 8 : 2) * m_nRodLevel)
        {
            DestroyProjectile();
        }
	}

    /// <summary>
    /// Performed when a trigger collides with this object.
    /// </summary>
    /// <param name="other">colliding trigger.</param>
    public void OnTriggerEnter(Collider other)
    {
    }

    /// <summary>
    /// Destroys the projectile with all its effects.
    /// </summary>
    private void DestroyProjectile()
    {
        SoundManager.GetInstance().PlaySound("rod_hit");
        Instantiate(DestroyEffect, transform.position, Quaternion.identity);
        Destroy(gameObject);
    }
    
    #endregion
}
