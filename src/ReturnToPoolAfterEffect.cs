using System.Collections;
using UnityEngine;

/// <summary>
/// 制御エフェクト（泡弾フラッシュ等）を、表示時間が過ぎたら ObjectPooler へ戻す。
/// プールで使うエフェクトはアニメーター/VFX を持たない（ConvertWadatsumiDefenseEffectHelper.CanUsePool）ので、終わりは決まった表示時間で決める。
/// </summary>
public class ReturnToPoolAfterEffect : MonoBehaviour
{
    [Header("エフェクトの設定")]
    [SerializeField, Tooltip("エフェクトを表示しておく時間（秒）。過ぎたらプールへ戻る")]
    private float effectDuration = 0.5f;

    private GameObject poolPrefab;
    private Coroutine returnCoroutine;

    private void OnEnable()
    {
        // Every activation restarts the timer, so a reused effect gets its full display time. The
        // pool activates the instance before the helper calls SetPoolPrefab, which is fine because
        // the prefab is read only when the time is up.
        returnCoroutine = StartCoroutine(ReturnAfterEffect());
    }

    private void OnDisable()
    {
        if (returnCoroutine != null)
        {
            StopCoroutine(returnCoroutine);
            returnCoroutine = null;
        }
    }

    /// <summary>
    /// 戻し先のプール（生成元のプレハブ）を記録する。プールを通さずに作られた場合は呼ばれず、終わったら破棄される
    /// </summary>
    public void SetPoolPrefab(GameObject prefab)
    {
        poolPrefab = prefab;
    }

    private IEnumerator ReturnAfterEffect()
    {
        yield return new WaitForSeconds(effectDuration);

        returnCoroutine = null;
        if (poolPrefab != null && ObjectPooler.Instance != null)
        {
            ObjectPooler.Instance.ReturnToPool(poolPrefab, gameObject);
            yield break;
        }

        Destroy(gameObject);
    }
}
