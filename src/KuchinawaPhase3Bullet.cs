/*
 * Holds a fixed power value of 1, set in Awake and read through GetPower; the bullet has no
 * movement of its own.
 */
using UnityEngine;

public class KuchinawaPhase3Bullet : MonoBehaviour
{
    // Fields
    private int power;

    // General methods
    private void Awake()
    {
        this.power = 1;
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    // Custom methods
    public int GetPower()
    {
        return this.power;
    }
}
