/*
 * Destroys game objects that touch this object's 2D trigger when they sit on a masked layer or
 * carry a listed tag, unless they or a parent have a BombResistant component. Optionally, once at
 * Start, it also sweeps the collider's bounding box: layer matches come from an overlap box and
 * tag matches from each tagged object's position, pooled in a set before the same resistance
 * check.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 接触したオブジェクトのうち、指定したレイヤーまたはタグのものを消去する。範囲内の対象を一度に消去することもできる。
/// プレイヤーの弾やボムの消去に使用可能。
/// </summary>
public class BulletEraser : MonoBehaviour
{
    [Header("消去設定")]
    [Tooltip("消去対象のレイヤーマスク")]
    [SerializeField] private LayerMask erasableLayerMask = default;
    
    [Tooltip("消去対象のタグ（複数指定可）")]
    [SerializeField] private string[] erasableTags;

    [Header("開始時の範囲消去")]
    [Tooltip("trueの場合、Start時に自身のコライダー範囲内の対象をすべて消去します。ボムのような一度きりの効果に使用します。")]
    [SerializeField] private bool eraseOnStart = false;

    void Start()
    {
       if(eraseOnStart)
       {
           EraseObjectsInArea();
       }
    }

    /// <summary>
    /// 衝突したオブジェクトのうち、指定したレイヤーまたはタグのものを消去する。
    /// </summary>
    /// <param name="collision">衝突したオブジェクトのコライダー</param>
    void OnTriggerStay2D(Collider2D collision)
    {
        // Tests the collider's layer bit in the mask; for example, layer 8 gives 1<<8 = 256, so a
        // mask value of 256 matches.
        bool isLayerErasable = (erasableLayerMask.value & (1 << collision.gameObject.layer)) > 0;
        bool isTagErasable = erasableTags.Contains(collision.tag);

        if (isLayerErasable || isTagErasable)
        {
            // The collider's own object or any ancestor carrying BombResistant is left alone.
            if (collision.GetComponentInParent<BombResistant>() != null)
            {
                return;
            }

            // Destroys the collider's own GameObject, not its parent or root.
            Destroy(collision.gameObject);
        }
    }
    
    /// <summary>
    /// 現在のコライダー範囲内にある対象のゲームオブジェクトをすべて消去します。
    /// </summary>
    private void EraseObjectsInArea()
    {
        Collider2D selfCollider = GetComponent<Collider2D>();
        if (selfCollider == null)
        {
            Debug.LogError("範囲消去にはコライダーが必要です。", this);
            return;
        }

        Bounds bounds = selfCollider.bounds;
        // A set, so an object matched by both layer and tag is queued only once.
        HashSet<GameObject> objectsToErase = new HashSet<GameObject>();

        // 1. レイヤーマスクによる範囲内の対象を検出
        Collider2D[] hits = Physics2D.OverlapBoxAll(bounds.center, bounds.size, 0f, erasableLayerMask);
        foreach (var hit in hits)
        {
            objectsToErase.Add(hit.gameObject);
        }
        
        // 2. タグによる範囲内の対象を検出
        foreach (var tag in erasableTags)
        {
            // Tagged objects are judged by their transform position alone, so one whose pivot lies
            // outside the bounds is kept even if its collider overlaps.
            GameObject[] taggedObjects = GameObject.FindGameObjectsWithTag(tag);
            foreach (var obj in taggedObjects)
            {
                // バウンディングボックス内にオブジェクトの中心があるかチェック
                if (bounds.Contains(obj.transform.position))
                {
                    objectsToErase.Add(obj);
                }
            }
        }

        // 範囲効果の発動ログ
        Debug.Log($"<color=green><b>範囲消去発動！ {objectsToErase.Count} 個の対象オブジェクトを検出しました。</b></color>", this);
        
        // 3. 検出されたオブジェクトを消去
        foreach (var obj in objectsToErase)
        {
            // Applies the same resistance rule as the trigger path to each queued object.
            if (obj != null && obj.GetComponentInParent<BombResistant>() == null)
            {
                Debug.Log($"<color=green><b>範囲効果で破壊: {obj.name}</b></color>", obj);
                Destroy(obj);
            }
        }
    }
}
