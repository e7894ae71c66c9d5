using DG.Tweening;
using System.Collections;
using UnityEngine;

public class VisualEasing : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public IEnumerator EasingTitleVisual()
    {
        bool complete = false;

        // The sound plays when the 0.5 s slide to x=40 begins.
        GetComponent<RectTransform>().DOAnchorPos(new Vector2(40, 0), 0.5f) 
            .SetEase(Ease.InOutQuint).OnStart(() => SoundManager.Instance.PlaySFX((int)AudioChannel.SFX, 2))
            .OnComplete(() => complete = true);

        // A killed tween never sets complete, so this wait would not end.
        yield return new WaitUntil(() => complete == true);
    }
}
