/*
 * Loops a shader's _Radius from 0 to 1 over 2 seconds on this renderer's own material instance,
 * which is destroyed together with the object.
 */
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;

public class MagicCircle : MonoBehaviour
{
    [SerializeField, ShowAssetPreview]
    public Material mat;
    [Watch]
    public float radius;

    private void Start()
    {
        mat = GetComponent<Renderer>().material;
        radius = 0;
        DOTween.To(() => radius, (num) => radius = num, 1, 2)
            .SetLoops(-1).SetLink(gameObject); // 破棄時にTweenも止める
      
        
    }
    private void OnDestroy()
    {
        if (mat != null)
        {
            Destroy(mat);
        }
    }
    private void Update()
    {
        mat.SetFloat("_Radius", radius);
    }
}
