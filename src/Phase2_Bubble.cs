/*
 * Grows a bubble from zero to scaleMax with a DOTween tween, waits one second, hides its sprite,
 * fires eight pooled bullets evenly spaced around its up direction, and then destroys itself.
 * StartBubble runs these steps in order as one coroutine begun in Start. The scaling step waits on
 * a flag that the tween's completion callback sets.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class Phase2_Bubble : MonoBehaviour
{
    [SerializeField][CustomLabel("撃ち返し弾の種類")]
    private GameObject normalBubbleOrefab;

    /// <summary>
    /// Set by the tween's OnComplete; StartScalling waits until it becomes true.
    /// </summary>
    bool completedScalling = false;
    [SerializeField][CustomLabel("最大のスケール")]
    private float scaleMax = 2f;
    [SerializeField][CustomLabel("スケーリングにかかる時間(秒)")]
    private float scallingDuration = 2f;

    int power = 1;

    void Start()
    {
        StartCoroutine(StartBubble());
    }

    void Update()
    {
        
    }

    IEnumerator StartScalling()
    {
        // Multiplying by 0 makes the tween start from zero scale; DOScale with a float scales all
        // three axes to scaleMax.
        gameObject.transform.localScale *= 0;
        gameObject.transform.DOScale(scaleMax, scallingDuration)
            .SetEase(Ease.OutCubic)
            .OnStart(() =>
            {
                SoundManager.Instance.PlaySFX(SFXName.SFXOnePart, 79);
            })
            .OnComplete(() =>
            {
                completedScalling = true;
            });

        yield return new WaitUntil(() => completedScalling == true);
    }

    IEnumerator StartBubble()
    {
        yield return StartCoroutine(StartScalling());
        yield return new WaitForSeconds(1f);
        gameObject.GetComponent<SpriteRenderer>().enabled = false;

        yield return StartCoroutine(Shot8way());

        Destroy(gameObject);
    }

    IEnumerator Shot8way()
    {
        if (normalBubbleOrefab == null)
        {
            Debug.LogError("撃ち返し弾のプレハブ(normalBubbleOrefab)が設定されていません。", this.gameObject);
            yield break;
        }

        int bulletCount = 8;
        // 45 degrees apart, so shots leave at 0, 45, up to 315 degrees from transform.up, turning
        // about the z axis.
        float angleStep = 360f / bulletCount; // 360度を弾数で等分した角度
        float bulletSpeed = 2f;
        Vector3 baseDirection = transform.up; // このオブジェクトの向きを基準にする
        Vector3[] shootingDirections = new Vector3[bulletCount];

        SoundManager.Instance.PlaySFX(SFXName.SFXOnePart, 80);

        for (int i = 0; i < bulletCount; i++)
        {
            // 基準方向からi * angleStep度回転させた方向ベクトルを計算
            shootingDirections[i] = Quaternion.Euler(0, 0, i * angleStep) * baseDirection;
            shootingDirections[i].z = 0; // 2Dなのでzを0にする

            // オブジェクトプールから弾を取得
            GameObject bulletInstance = ObjectPooler.Instance.SpawnFromPool(normalBubbleOrefab, transform.position, transform.rotation, true);

            if (bulletInstance != null)
            {
                EnemyBullet bulletComponent = bulletInstance.GetComponent<EnemyBullet>();
                bulletComponent.SetPoolPrefab(normalBubbleOrefab);
                bulletComponent.SetSpeed(bulletSpeed);

                bulletComponent.SetVelocity(shootingDirections[i]);
                bulletComponent.SetPower(power);
            }
        }
        yield return null; // すべての弾が発射された後に待機
    }
}
