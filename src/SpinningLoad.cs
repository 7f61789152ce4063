using UnityEngine;

/// <summary>
/// A loading indicator that keeps turning its transform around the z axis.
/// </summary>
public class SpinningLoad : MonoBehaviour
{
    /// <summary>
    /// Degrees per second, clockwise.
    /// </summary>
    public float Speed = 360f;

    /// <summary>
    /// Update is called once per frame.
    /// </summary>
    void Update()
    {
        transform.Rotate(0f, 0f, -Speed * Time.deltaTime);
    }
}
