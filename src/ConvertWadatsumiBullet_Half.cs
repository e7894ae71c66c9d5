/*
 * A pooled defensive circle is parented to the player and grown by a scale tween while Update
 * counts down its lifetime. When the lifetime runs out, the circle releases itself. On contact
 * with an enemy bullet or bubble it spawns the settings' defense effect, plays a sound and removes
 * the blocked object. The pool hooks and OnDisable clear the life flag, and the return hook also
 * kills tweens, detaches the circle from the player and resets its scale.
 */
using UnityEngine;
using DG.Tweening;

// 綿津見コンバートハーフチャージ弾: 防御円をプレイヤーに追従させ、触れた敵弾を消す。
// 発射時はスケール0から開始し、生存時間の4割をかけてScaleMaxまで拡大する。
public class ConvertWadatsumiBullet_Half : MonoBehaviour, IPoolablePlayerBullet
{
    // 防御円の最大スケール
    private const float ScaleMax = 1.5f;

    private float remainingLifeTime;
    /// <summary>
    /// Gates the countdown; only a successful Initialize sets it, so a circle spawned but not
    /// initialized never expires by itself.
    /// </summary>
    private bool isLifeActive;
    private GameObject defenseEffectPrefab;
    private PlayerAttack_ConvertBullet attack;

    public void OnSpawnedFromPool()
    {
        isLifeActive = false;
    }

    public void OnReturnedToPool()
    {
        isLifeActive = false;
        transform.DOKill();
        // Also kills tweens targeted at the GameObject, not only those on the transform.
        DG.Tweening.DOTween.Kill(gameObject);

        if (transform.parent != null)
        {
            // Detaches from the player so the pooled object is not carried along while inactive.
            transform.SetParent(null);
        }

        transform.localScale = Vector3.one;
    }

    private void Awake()
    {
        attack = GetComponent<PlayerAttack_ConvertBullet>();
    }

    public void Initialize(ConvertWadatsumiSettings settings, Transform playerTransform, float power)
    {
        if (settings == null)
        {
            Debug.LogError("ConvertWadatsumiSettingsがセットされていません。PlayerShotManagerのインスペクターで設定を確認してください。");
            PlayerBulletPoolHelper.Release(gameObject);
            return;
        }

        isLifeActive = true;
        transform.SetParent(playerTransform);

        if (attack != null)
        {
            attack.SetPower(power);
        }

        remainingLifeTime = settings.halfChargeLifeTime;
        defenseEffectPrefab = settings.halfChargeDefenseEffectPrefab;

        // スケール0から開始し、ScaleMaxまで拡大する
        transform.localScale = Vector3.zero;
        // With a 5 s lifetime the circle reaches full size after 2 s and stays there for the
        // remaining 3 s.
        transform.DOScale(ScaleMax, remainingLifeTime * 0.4f).SetEase(Ease.OutCubic).SetLink(gameObject);
    }

    private void Update()
    {
        if (!isLifeActive)
        {
            return;
        }

        remainingLifeTime -= Time.deltaTime;

        if (remainingLifeTime <= 0f)
        {
            // The flag is cleared first so no later frame can release the circle a second time.
            isLifeActive = false;
            PlayerBulletPoolHelper.Release(gameObject);
        }
    }

    private void OnDisable()
    {
        isLifeActive = false;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("EnemyBullet") || collision.CompareTag("WadatsumiPhase3Bubble"))
        {
            if (defenseEffectPrefab != null)
            {
                ConvertWadatsumiDefenseEffectHelper.Spawn(defenseEffectPrefab, collision.transform.position);
            }

            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_CONVERT_SHOT, 85);
            DisableBlockedBullet(collision.gameObject);
        }
    }

    private void DisableBlockedBullet(GameObject blockedBullet)
    {
        // Goes back to the enemy pool only when the object has an EnemyBullet with a pool prefab
        // and a pooler exists; anything else, such as a bubble without EnemyBullet, is destroyed.
        if (blockedBullet.TryGetComponent<EnemyBullet>(out var enemyBullet) && enemyBullet.GetPoolPrefab() != null && ObjectPooler.Instance != null)
        {
            ObjectPooler.Instance.ReturnToPool(enemyBullet.GetPoolPrefab(), blockedBullet);
        }
        else
        {
            Destroy(blockedBullet);
        }
    }
}
