/*
 * Raises the object by Speed world units on every frame.
 */
using UnityEngine;

public class MoveUpBehaviour : MonoBehaviour 
{
    public float Speed = 0.0f;

    void Update () 
    {
        transform.position += Vector3.up * Speed;
    }
}
