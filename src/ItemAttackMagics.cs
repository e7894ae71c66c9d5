/*
 * Defines two money pickups and a short-lived visual effect. LargeKon and SmallKon react to the
 * player's trigger, do nothing while the player's PlayerHealth reports death or being trapped, and
 * otherwise play a sound, add the MoneyManager amount for their size and destroy themselves.
 * PowerupEffect floats its object upward and fades it out with DOTween, then destroys it.
 */
using UnityEngine;
using DG.Tweening;


public class LargeKon : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {

    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            PlayerHealth playerHealth = collision.GetComponent<PlayerHealth>();
            if (playerHealth != null)
            {
                // A player without PlayerHealth skips this check and still collects.
                if (playerHealth.IsDeath || playerHealth.IsTrapped())
                {
                    return;
                }
            }

            //魂を得るSE入力
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX, 34);
            
            int konNumGainedFromLarge = MoneyManager.Instance.GetKonNumGainedFromLarge();
            MoneyManager.Instance.AddMoney(konNumGainedFromLarge);

            Destroy(gameObject);
        }
    }
}

public class PowerupEffect : MonoBehaviour
{
    [SerializeField, Tooltip("上昇する距離")] float _moveDistance = 0.5f;
    [SerializeField, Tooltip("演出時間")] float _duration = 0.5f;
    private void Start()
    {
        // The move and the fade run in parallel over the same duration, and the fade's completion
        // callback destroys the object.
        transform.DOLocalMoveY(transform.localPosition.y + _moveDistance, _duration);

        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.DOFade(0, _duration).OnComplete(() =>
            {
                Destroy(gameObject);
            });
        }
        else
        {
            // Without a SpriteRenderer nothing fades, so a timed Destroy matching the move
            // duration removes the object instead.
            Destroy(gameObject, _duration);
        }
    }
}

public class SmallKon : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {

    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            //Playerを取得し、HPとデスフラグで判定
            PlayerHealth playerHealth = collision.GetComponent<PlayerHealth>();
            if (playerHealth != null)
            {
                if (playerHealth.IsDeath || playerHealth.IsTrapped())
                {
                    return;
                }
            }

            //魂を得るSE入力
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX, 34);
            
            // Destroy takes effect at the end of the frame, so the money below is still added.
            Destroy(gameObject);
            int konNumGainedFromSmall = MoneyManager.Instance.GetKonNumGainedFromSmall();
            MoneyManager.Instance.AddMoney(konNumGainedFromSmall);
        }
    }
}
