/*
 * Spawns player bullets through ObjectPooler when it exists, otherwise through Instantiate, and
 * takes them back through Release. Each pooled instance is tagged with a PlayerPoolable that
 * remembers its prefab, so Release can return it under the same key; an object without a usable
 * tag is destroyed. Objects implementing IPoolablePlayerBullet get OnSpawnedFromPool after setup
 * and OnReturnedToPool before their tweens and coroutines are stopped. VFX Graph prefabs skip the
 * pool and are created and destroyed each time.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.VFX;

/// <summary>
/// Remembers the prefab an instance was pooled from. EnsurePoolable adds it on the first pooled
/// spawn and updates it on each later spawn.
/// </summary>
[DisallowMultipleComponent]
public class PlayerPoolable : MonoBehaviour
{
    /// <summary>
    /// Null until SetPoolPrefab is called; while null, TryReturnToPool refuses and Release destroys
    /// the object.
    /// </summary>
    private GameObject poolPrefab;

    public void SetPoolPrefab(GameObject prefab)
    {
        poolPrefab = prefab;
    }

    public bool TryReturnToPool()
    {
        // An inactive object is treated as already returned, which blocks a second return.
        if (poolPrefab == null || ObjectPooler.Instance == null || gameObject.activeSelf == false)
        {
            return false;
        }

        // Order matters: the notice goes out while the object is still live, then tweens,
        // coroutines and invokes are stopped, and only then does the pooler take it.
        NotifyReturnedToPool();
        PrepareForPoolReturn();
        ObjectPooler.Instance.ReturnToPool(poolPrefab, gameObject);
        return true;
    }

    private void NotifyReturnedToPool()
    {
        IPoolablePlayerBullet poolable;
        if (TryGetComponent(out poolable))
        {
            poolable.OnReturnedToPool();
        }
    }

    private void PrepareForPoolReturn()
    {
        // Passing false kills the tweens without jumping to their end values. The second call
        // covers tweens whose target is the GameObject rather than its Transform.
        transform.DOKill(false);
        DOTween.Kill(gameObject, false);

        MonoBehaviour[] scripts = GetComponents<MonoBehaviour>();
        for (int i = 0; i < scripts.Length; i++)
        {
            MonoBehaviour script = scripts[i];
            // Every MonoBehaviour on the object except this one has its coroutines stopped.
            if (script != null && script != this)
            {
                script.StopAllCoroutines();
            }
        }

        CancelInvoke();
    }
}

/// <summary>
/// プレイヤー弾とVFXGraph演出専用の共通生成・返却ヘルパー。
/// BaseBullet系はObjectPoolerで再利用し、VFXGraphは状態初期化の不安定性を避けて従来通り都度インスタンス化する。
/// </summary>
public static class PlayerBulletPoolHelper
{
    public const int ConvertBulletPrewarmCount = 8;
    public const int ConvertBarragePrewarmCount = 24;
    public const int KuramaRotatingBulletPrewarmCount = 20;
    public const int KonburstEffectPrewarmCount = 4;
    public const int KonburstIconPrewarmCount = 12;

    public static GameObject Spawn(GameObject prefab, Vector3 worldPosition, Quaternion rotation, Action<GameObject> beforeActivate = null)
    {
        return SpawnInternal(prefab, worldPosition, rotation, null, beforeActivate);
    }

    public static GameObject SpawnAsChild(
        GameObject prefab,
        Transform parent,
        Vector3 localPosition,
        Quaternion localRotation,
        Action<GameObject> beforeActivate = null)
    {
        if (prefab == null)
        {
            return null;
        }

        if (parent == null)
        {
            // With no parent, the local values are used as world position and rotation.
            return Spawn(prefab, localPosition, localRotation, beforeActivate);
        }

        // The pooler spawns the object at this world point; SpawnInternal then reparents it and
        // reapplies the local values.
        Vector3 worldPosition = parent.TransformPoint(localPosition);
        return SpawnInternal(prefab, worldPosition, localRotation, parent, beforeActivate, localPosition, localRotation);
    }

    /// <summary>
    /// VFXGraph演出を生成する。状態を共有するVFXGraphは、プール再利用すると同一原点へ固まるため使用しない。
    /// </summary>
    public static GameObject SpawnVfxEffect(
        GameObject prefab,
        Vector3 worldPosition,
        Quaternion rotation,
        Action<GameObject> beforeActivate = null)
    {
        if (prefab == null)
        {
            return null;
        }

        // A fresh Instantiate whose prefab key is never set, so a later Release destroys the
        // object instead of pooling it.
        GameObject instance = UnityEngine.Object.Instantiate(prefab, worldPosition, rotation);
        if (beforeActivate != null)
        {
            beforeActivate(instance);
        }

        return instance;
    }

    public static void DestroyEffect(GameObject instance)
    {
        if (instance == null)
        {
            return;
        }

        UnityEngine.Object.Destroy(instance);
    }

    /// <summary>
    /// VFXGraphを使用するプレハブ判定。VFXGraphは安定再利用を優先して都度生成・都度破棄する。
    /// </summary>
    public static bool UsesVfxGraph(GameObject prefab)
    {
        // Only the prefab's root GameObject is checked for a VisualEffect.
        return prefab != null && prefab.GetComponent<VisualEffect>() != null;
    }

    /// <summary>
    /// BaseBulletのプールプレハブを回収する。非アクティブ済みの重複呼び出しは無視し、削除済み参照にはUnityのnull判定を使う。
    /// </summary>
    public static void Release(GameObject instance)
    {
        // Unity's null check catches destroyed objects, and inactive ones are skipped, so a
        // repeated Release does nothing.
        if (instance == null || !instance.activeSelf)
        {
            return;
        }

        PlayerPoolable poolable;
        // Falls through to Destroy when there is no PlayerPoolable or it refuses the return.
        if (instance.TryGetComponent(out poolable) && poolable.TryReturnToPool())
        {
            return;
        }

        UnityEngine.Object.Destroy(instance);
    }

    public static void Prewarm(GameObject prefab, int count)
    {
        // Does nothing for a null prefab, a count of zero or less, or a missing pooler.
        if (prefab == null || count <= 0 || ObjectPooler.Instance == null)
        {
            return;
        }

        ObjectPooler.Instance.PrewarmPool(prefab, count);
    }

    private static GameObject SpawnInternal(
        GameObject prefab,
        Vector3 worldPosition,
        Quaternion rotation,
        Transform parent,
        Action<GameObject> beforeActivate,
        Vector3? localPosition = null,
        Quaternion? localRotation = null)
    {
        if (prefab == null)
        {
            return null;
        }

        if (ObjectPooler.Instance != null)
        {
            // The object is switched on only after parenting and beforeActivate, so its setup is
            // in place when it activates.
            GameObject pooledInstance = ObjectPooler.Instance.SpawnFromPool(prefab, worldPosition, rotation, false);
            if (pooledInstance != null)
            {
                // Every pooled instance gets its prefab key here, so Release can return it to the
                // matching pool.
                EnsurePoolable(pooledInstance, prefab);

                if (parent != null)
                {
                    // With false, the world values from the pooler become local values; local
                    // position and rotation are then overwritten when given.
                    pooledInstance.transform.SetParent(parent, false);
                    if (localPosition.HasValue)
                    {
                        pooledInstance.transform.localPosition = localPosition.Value;
                    }

                    if (localRotation.HasValue)
                    {
                        pooledInstance.transform.localRotation = localRotation.Value;
                    }
                }

                if (beforeActivate != null)
                {
                    beforeActivate(pooledInstance);
                }

                // Activation comes before the spawn notice, so OnSpawnedFromPool sees an active
                // object.
                pooledInstance.SetActive(true);
                NotifySpawnedFromPool(pooledInstance);
                return pooledInstance;
            }
        }

        // Used when there is no pooler or the pooler returns null. The instance gets no prefab
        // key, so a later Release destroys it.
        GameObject fallbackInstance = parent != null
            ? UnityEngine.Object.Instantiate(prefab, parent)
            : UnityEngine.Object.Instantiate(prefab, worldPosition, rotation);

        if (parent != null)
        {
            if (localPosition.HasValue)
            {
                fallbackInstance.transform.localPosition = localPosition.Value;
            }

            if (localRotation.HasValue)
            {
                fallbackInstance.transform.localRotation = localRotation.Value;
            }
        }

        // Here beforeActivate runs after Instantiate, so for an active prefab Awake and OnEnable
        // have already run.
        if (beforeActivate != null)
        {
            beforeActivate(fallbackInstance);
        }
        NotifySpawnedFromPool(fallbackInstance);
        return fallbackInstance;
    }

    private static void EnsurePoolable(GameObject instance, GameObject prefab)
    {
        PlayerPoolable poolable;
        // The component is added only once; later spawns reuse it and reset its prefab.
        if (instance.TryGetComponent(out poolable) == false)
        {
            poolable = instance.AddComponent<PlayerPoolable>();
        }

        poolable.SetPoolPrefab(prefab);
    }

    private static void NotifySpawnedFromPool(GameObject instance)
    {
        IPoolablePlayerBullet poolable;
        if (instance.TryGetComponent(out poolable))
        {
            poolable.OnSpawnedFromPool();
        }
    }
}
