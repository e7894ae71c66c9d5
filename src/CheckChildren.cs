/*
 * Destroys its GameObject once an Update call finds it has no child transforms.
 */
using UnityEngine;

public class CheckChildren : MonoBehaviour
{ 
    void Start()
    {   
    }

    void Update()
    {
        if(transform.childCount == 0)
        {
            Destroy(this.gameObject);
        }
    }
}
