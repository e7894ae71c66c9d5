/*
 * Keeps one queue of inactive instances per prefab, keyed by the prefab asset itself.
 * SpawnFromPool dequeues an instance or creates one, then detaches and places it. ReturnToPool
 * re-parents the object under the pooler, deactivates it and queues it once. The static
 * ReturnOrDestroy serves objects that may or may not have come from a pool, and it skips anything
 * already inactive, so a second return does nothing. PrewarmPool fills a queue in advance with
 * inactive children.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// プレハブごとのオブジェクトプール（シーンごとのシングルトン）。返却されたオブジェクトは非アクティブで待機する。
/// </summary>
public class ObjectPooler : MonoBehaviour
{
    public static ObjectPooler Instance { get; private set; }

    private readonly Dictionary<GameObject, Queue<GameObject>> pools = new Dictionary<GameObject, Queue<GameObject>>();

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// プールから取り出して位置と回転を設定する。空なら新しく生成する
    /// </summary>
    public GameObject SpawnFromPool(GameObject prefab, Vector3 position, Quaternion rotation, bool active = true)
    {
        if (prefab == null)
        {
            return null;
        }

        Queue<GameObject> pool = GetPool(prefab);
        GameObject obj = null;
        // 破棄済みのオブジェクトは飛ばす
        while (pool.Count > 0 && obj == null)
        {
            // Unity objects destroyed while queued compare equal to null, so the loop keeps
            // dequeuing until it finds a live one or the queue is empty.
            obj = pool.Dequeue();
        }

        if (obj == null)
        {
            obj = CreateInstance(prefab);
        }

        // Detached from the pooler so the object is placed in world space.
        obj.transform.SetParent(null);
        obj.transform.position = position;
        obj.transform.rotation = rotation;
        // Passing active false lets the caller configure the object before enabling it.
        obj.SetActive(active);
        return obj;
    }

    /// <summary>
    /// 非アクティブにしてプールへ戻す
    /// </summary>
    public void ReturnToPool(GameObject prefab, GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        // Without a prefab key there is no queue to return to, so the object is destroyed.
        if (prefab == null)
        {
            Destroy(obj);
            return;
        }

        // 先にプールの子にしてから止める（弾は OnDisable でプールへ戻ったかを親で見分ける）
        obj.transform.SetParent(transform);
        obj.SetActive(false);
        Queue<GameObject> pool = GetPool(prefab);
        // Contains scans the queue so repeated returns never queue the same object twice.
        if (!pool.Contains(obj))
        {
            pool.Enqueue(obj);
        }
    }

    /// <summary>
    /// 出ている弾をプールへ戻す。プールから出ていない（プレハブ不明・プールなし）ものは破棄する。戻し済みなら何もしない
    /// </summary>
    public static void ReturnOrDestroy(GameObject prefab, GameObject obj)
    {
        // An inactive object counts as already returned, so it is neither pooled again nor
        // destroyed.
        if (!obj.activeSelf)
        {
            return;
        }

        if (prefab != null && Instance != null)
        {
            Instance.ReturnToPool(prefab, obj);
            return;
        }

        Destroy(obj);
    }

    /// <summary>
    /// あらかじめ指定数まで生成しておく
    /// </summary>
    public void PrewarmPool(GameObject prefab, int count)
    {
        if (prefab == null)
        {
            return;
        }

        Queue<GameObject> pool = GetPool(prefab);
        // Counts what is already queued, so for 3 queued and count 10 it creates 7, and a repeat
        // call adds nothing.
        while (pool.Count < count)
        {
            pool.Enqueue(CreateInstance(prefab));
        }
    }

    private GameObject CreateInstance(GameObject prefab)
    {
        // Created under the pooler and inactive, the same state as a returned object.
        GameObject obj = Instantiate(prefab, transform);
        obj.SetActive(false);
        return obj;
    }

    private Queue<GameObject> GetPool(GameObject prefab)
    {
        if (!pools.TryGetValue(prefab, out Queue<GameObject> pool))
        {
            pool = new Queue<GameObject>();
            pools.Add(prefab, pool);
        }

        return pool;
    }
}
