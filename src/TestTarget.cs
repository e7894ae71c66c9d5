using UnityEngine;

public class TestTarget : MonoBehaviour
{
    float sec = 0.0f; // timer

    // Update is called once per frame
    void Update()
    {
        sec += Time.deltaTime;
        var pos = this.transform.position;
        // x swings between -3 and 3, completing one cycle every 2π seconds.
        pos.x = Mathf.Sin(sec)*3;
        this.transform.position = pos;
    }
}
