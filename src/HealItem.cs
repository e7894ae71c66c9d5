/*
 * Handles a pickup that, when the player touches it, heals by a fixed 2 if health is below
 * maximum, or otherwise adds MoneyManager's powerup amount of money, playing a sound either way
 * and then destroying itself.
 */
using UnityEngine;

public class HealItem : MonoBehaviour
{
    GameObject player;
    void Start()
    {
        // The player object is cached once here, so OnTriggerEnter2D reads PlayerHealth from it
        // rather than from the colliding object.
        player = PlayerAccess.GetGameObject();
    }

    void Update()
    {
        
    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // プレイヤーであることを確認
        if (!collision.CompareTag("Player"))
            return;

        PlayerHealth playerHealth = player.GetComponent<PlayerHealth>();

        if (playerHealth == null)
            return;

        int currentHealth = playerHealth.GetCurrentHealth();
        int currentMaxHealth = playerHealth.GetCurrentMaxHealth();

        if (currentHealth < currentMaxHealth)
        {
            //体力回復のSE入力
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX, (int)SFXList.SFX_GET_HEART);

            int healItemValue = 2; // 固定値
            
            // 回復処理
            playerHealth.Heal(healItemValue);
        }
        else
        {
            //魂を得るSE入力
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX, 34);

            //魂の取得
            int konNumGainedFromPowerup = MoneyManager.Instance.GetKonNumGainedFromPowerup();
            MoneyManager.Instance.AddMoney(konNumGainedFromPowerup);
            Debug.Log($"体力が最大なので魂{konNumGainedFromPowerup}を獲得しました！");
        }
        Destroy(this.gameObject);
    }
}
