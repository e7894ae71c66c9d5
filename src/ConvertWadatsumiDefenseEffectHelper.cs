/*
 * Spawns a one-shot effect prefab at a world position. It reuses an ObjectPooler instance when the
 * prefab qualifies and falls back to plain Instantiate otherwise. A prefab qualifies only if it
 * carries ReturnToPoolAfterEffect and does not use a VFX Graph. Prewarm fills the pool with 16
 * copies of such a prefab ahead of use.
 */
using UnityEngine;

/// <summary>
/// WadatsumiBehavior 用における半チャージ弾・フルチャージSEの防御エフェクトスポーン処理。
/// </summary>
public static class ConvertWadatsumiDefenseEffectHelper
{
    /// <summary>制御エフェクト用プールの初期生成数</summary>
    public const int DefenseEffectPrewarmCount = 16;

    //========================
    // 公開メソッド
    //========================

    /// <summary>プール使用可能かどうか（制御エフェクト専用・アニメータ/VFXなし）</summary>
    public static bool CanUsePool(GameObject prefab)
    {
        return prefab != null
            && !PlayerBulletPoolHelper.UsesVfxGraph(prefab)
            && prefab.GetComponent<ReturnToPoolAfterEffect>() != null;
    }

    /// <summary>
    /// 制御エフェクト（泡弾フラッシュ等）をスポーンする。プール対象であればプールから生成する。
    /// エフェクトの終了はエフェクト側([ReturnToPoolAfterEffect])が責任を持つ。
    /// </summary>
    public static void Spawn(GameObject prefab, Vector3 worldPosition)
    {
        if (prefab == null)
        {
            return;
        }

        if (!CanUsePool(prefab) || ObjectPooler.Instance == null)
        {
            Object.Instantiate(prefab, worldPosition, Quaternion.identity);
            return;
        }

        GameObject instance = ObjectPooler.Instance.SpawnFromPool(prefab, worldPosition, Quaternion.identity, true);
        if (instance == null)
        {
            // A null from the pool still produces an effect, as an unpooled copy.
            Object.Instantiate(prefab, worldPosition, Quaternion.identity);
            return;
        }

        ReturnToPoolAfterEffect returnEffect = instance.GetComponent<ReturnToPoolAfterEffect>();
        if (returnEffect != null)
        {
            // Tells the pooled instance which prefab it belongs to. Spawn keeps no reference to
            // it, so ending the effect is left to that component.
            returnEffect.SetPoolPrefab(prefab);
        }
    }

    /// <summary>制御エフェクト単体プレハブの事前生成（Warm Up）</summary>
    public static void Prewarm(GameObject prefab)
    {
        if (!CanUsePool(prefab) || ObjectPooler.Instance == null)
        {
            return;
        }

        ObjectPooler.Instance.PrewarmPool(prefab, DefenseEffectPrewarmCount);
    }
}
