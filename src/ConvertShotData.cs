/*
 * Asset holding tuning numbers for each shot type: half and full power, soul-burst gauge gain and
 * soul-burst power. WADATSUMI adds healing values, and KUCHINAWA adds a saber power and separate
 * half-charge gauge gains. Those two types each read one dedicated subclass instance, while every
 * other type is looked up in the serialized list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ConvertShotData", menuName = "ChihimeProject/ConvertShotData")]
public class ConvertShotData : ScriptableObject
{
    [System.Serializable]
    public class ShotStats
    {
        public SHOT_TYPE shotType;       // どの技か
        public float powerHalf;
        public float powerFull;
        public float gaugeIncreaseAmount;      // 魂バーストゲージ増加量
        public float konburstPower; // 魂バースト時の威力
    }

    [System.Serializable]
    public class WadatsumiShotStats : ShotStats
    {
        public int healOnStart;               // 回収時の回復量
        public int healOnRedHeart;            // 赤ハート取得時の回復量
    }

    [System.Serializable]
    public class KuchinawaShotStats : ShotStats
    {
        [Tooltip("Saber モード半チャージ斬撃の威力")]
        public float powerHalfSaber = 10f;
        [Tooltip("Normal モード半チャージヒット時の魂バーストゲージ増加量（設置型 SnakeBit 用）")]
        public float halfChargeGaugeIncreaseNormal = 0.005f;
        [Tooltip("Saber モード半チャージヒット時の魂バーストゲージ増加量")]
        public float halfChargeGaugeIncreaseSaber = 0.001f;
    }

    [SerializeField] private List<ShotStats> statsList = new List<ShotStats>();     // 基本は1技に対して1データ
    [SerializeField] private WadatsumiShotStats wadatsumiStats = new WadatsumiShotStats();
    [SerializeField] private KuchinawaShotStats kuchinawaStats = new KuchinawaShotStats();

    // 技の種類に応じたステータスを返す
    public ShotStats GetStats(SHOT_TYPE type)
    {
        // Callers needing the heal or saber fields must cast the returned ShotStats to the
        // matching subclass.
        if (type == SHOT_TYPE.WADATSUMI) return wadatsumiStats;
        if (type == SHOT_TYPE.KUCHINAWA) return kuchinawaStats;
        // List.Find returns the first entry whose shotType matches, so later duplicates are
        // ignored and an absent type yields null. List entries tagged WADATSUMI or KUCHINAWA are
        // never returned.
        return statsList.Find(s => s.shotType == type);
    }
}
