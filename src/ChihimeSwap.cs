/*
 * Plays a short sprite-flip animation on a UI Image each time the object is enabled. It steps
 * through four sprites and plays a sound effect at the start of each cycle.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ChihimeSwap : MonoBehaviour
{
    [SerializeField, ShowAssetPreview]
    [Tooltip("スワップする画像")]
    private Sprite[] swapImages;
    private Image image;
    private float swapDuration = .2f;
    static readonly int maxSwapNum = 2;
    /// <summary>
    /// Awake runs before OnEnable, so the first sprite is shown before the coroutine starts.
    /// swapImages needs at least four entries.
    /// </summary>
    void Awake()
    {
        image = GetComponent<Image>();
        image.sprite = swapImages[0];
    }
    private void OnEnable()
    {
        StartCoroutine(SwapAnimation());
    }

    public IEnumerator SwapAnimation()
    {
        var number = 0;
        SwapBackGroundImage(0);
        // Each cycle waits five times for 0.2 s, so the two cycles take about 2.0 s in total.
        while (number < maxSwapNum)
        {
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_SYSTEM2, 104);
            yield return new WaitForSeconds(swapDuration);
            SwapBackGroundImage(1);        
         
            yield return new WaitForSeconds(swapDuration);
            SwapBackGroundImage(2);
         
            yield return new WaitForSeconds(swapDuration);
            SwapBackGroundImage(3);          
            yield return new WaitForSeconds(swapDuration);
            SwapBackGroundImage(3);
            yield return new WaitForSeconds(swapDuration);
            number++;
        }
    }
    void SwapBackGroundImage(int n)
    {
        image.sprite = swapImages[n];
      
    }
}
