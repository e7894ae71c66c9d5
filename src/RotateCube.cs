/*
 * Spins the object every frame on all three axes by speed degrees. While held, Q raises speed by
 * 0.1 per frame and W lowers it.
 */
using NaughtyAttributes;
using UnityEngine;
public class RotateCube : MonoBehaviour
{
    [Watch]
    public float speed = 0f;
    [Watch]
    public bool stop = false;
    void Update()
    {
        // qキーで高速回転
        if (Input.GetKey(KeyCode.Q))
        {
            speed += 0.1f;
        }
        else if (Input.GetKey(KeyCode.W))
        {
            speed -= 0.1f;
        }
        if (!stop)
        {
            transform.Rotate(new Vector3(speed, speed, speed));

        }
    }
}
