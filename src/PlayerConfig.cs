/*
 * Holds the player's tuning numbers as one asset, grouped by the component they feed: movement,
 * normal shots and gauges, health, bombs and effect timing. Fields are private and serialized for
 * the Inspector, and code reads them through read-only properties. Only the speed-level lookups
 * add logic, mapping levels 0 to 2 onto the Lv1 to Lv3 values.
 */
using UnityEngine;

/// <summary>
/// プレイヤーの調整値を一元管理する ScriptableObject。
/// スピード Lv や通常弾威力 Lv のデフォルト値はここで決める。
/// </summary>
[CreateAssetMenu(fileName = "PlayerConfig", menuName = "ChihimeProject/Player/PlayerConfig")]
public class PlayerConfig : ScriptableObject
{
  [Header("移動（PlayerMovement 由来）")]
  [SerializeField, Tooltip("スピード Lv1 の移動速度")] private float moveSpeedLv1 = 7f;
  [SerializeField, Tooltip("スピード Lv2 の移動速度")] private float moveSpeedLv2 = 8f;
  [SerializeField, Tooltip("スピード Lv3 の移動速度")] private float moveSpeedLv3 = 9f;
  [SerializeField, Tooltip("スピード Lv1 時の Animator 再生速度")] private float animSpeedLv1 = 0.7f;
  [SerializeField, Tooltip("スピード Lv2 時の Animator 再生速度")] private float animSpeedLv2 = 0.8f;
  [SerializeField, Tooltip("スピード Lv3 時の Animator 再生速度")] private float animSpeedLv3 = 0.9f;
  [SerializeField, Tooltip("体の半分の幅（壁クランプ用）")] private float bodyHalfWidth = 0.5f;
  [SerializeField, Tooltip("サイドテール分の幅（壁クランプ用）")] private float sideTailWidth = 0.2f;
  [SerializeField, Tooltip("壁クランプ左マージン補正")] private float wallClampBias = 0.1f;
  [SerializeField, Tooltip("壁クランプ右マージン補正")] private float wallClampBias2 = 0.2f;
  /// <summary>
  /// Stores a count, not a duration. At 60 updates per second, 200 entries cover about 3.3 s.
  /// </summary>
  [SerializeField, Tooltip("位置履歴の最大保持数（約3.3秒分）")] private int positionHistoryMaxCount = 200;

  [Header("通常弾（PlayerShotManager 由来）")]
  [SerializeField, Tooltip("通常弾の移動量（下方向）")] private float normalBulletSpeed = -20f;
  /// <summary>
  /// 0.05 s between shots is at most 20 shots per second.
  /// </summary>
  [SerializeField, Tooltip("通常弾の発射間隔（秒）")] private float shotInterval = 0.05f;
  [SerializeField, Tooltip("通常弾の通常威力")] private float normalShotPowerNormal = 1f;
  [SerializeField, Tooltip("通常弾の溜め威力")] private float normalShotPowerCharge = 1.5f;
  [SerializeField, Tooltip("溜めに必要な時間（秒）")] private float chargeDuration = 1f;
  /// <summary>
  /// After a 1 s charge, 30 shots at 0.05 s apart last about 1.5 s.
  /// </summary>
  [SerializeField, Tooltip("チャージ後に連続発射できる通常弾の数")] private int chargeNormalShotNum = 30;

  [SerializeField, Tooltip("魂バートゲージ1の溜まる速度")] private float gauge1Speed = 2f;
  [SerializeField, Tooltip("魂バートゲージ1の減少速度")] private float gauge1MinusSpeed = 1f;
  [SerializeField, Tooltip("魂バートゲージ2の溜まる速度")] private float gauge2Speed = 2f;
  [SerializeField, Tooltip("魂バートゲージ2の減少速度")] private float gauge2MinusSpeed = 1f;
  [SerializeField, Tooltip("集中チャージに必要な時間（秒）")] private float focusChargeDuration = 1f;
  [SerializeField, Tooltip("集中チャージインジケータの回転速度")] private float indicatorRotationSpeed = 5f;
  [SerializeField, Tooltip("吸魂フィールドの色フェード時間（秒）")] private float fieldColorFadeDuration = 0.2f;

  [Header("体力（PlayerHealth 由来）")]
  [SerializeField, Tooltip("HP の上限（半ハート換算）")] private int healthLimit = 10;
  [SerializeField, Tooltip("被弾後の無敵時間（秒）")] private float invincibilityDuration = 2f;
  /// <summary>
  /// If spread evenly, ten blinks over the 2 s of invincibility give one blink every 0.2 s.
  /// </summary>
  [SerializeField, Tooltip("無敵時の点滅回数")] private int invincibilityBlinkCount = 10;
  [SerializeField, Tooltip("泡脱出に必要な左右連打回数")] private int requiredStruggleCount = 10;
  [SerializeField, Tooltip("泡解放後の無敵時間（秒）")] private float bubbleImmunityDuration = 2f;
  [SerializeField, Tooltip("被弾後の喰らいボム受付時間（秒）")] private float graceBombTimeWindow = 0.15f;
  [SerializeField, Tooltip("喰らいボム受付中のタイムスケール")] private float graceBombTimeScale = 0.1f;

  [Header("ボム・魂バースト（PlayerBombManager 由来）")]
  [SerializeField, Tooltip("魂バースト演出時間（秒）")] private float konburstDuration = 5f;
  [SerializeField, Tooltip("ボムの最大所持数")] private int bombMaxNum = 5;
  [SerializeField, Tooltip("ボム1発の威力")] private float bombPower = 20f;
  /// <summary>
  /// A threshold just below 1 means a gauge value such as 0.9995 already counts as full.
  /// </summary>
  [SerializeField, Tooltip("魂バースト判定の閾値")] private float konburstThreshold = 0.999f;

  [SerializeField, Tooltip("ハクメン魂バースト分身の最大数")] private int maxHakumenClones = 2;

  [Header("クラマ魂バースト演出")]
  [SerializeField, Tooltip("アイコンが出現する半径")] private float kuramaEffectRadius = 3f;
  [SerializeField, Tooltip("1秒間に生成されるアイコン数")] private int kuramaIconsPerSecond = 10;
  /// <summary>
  /// At 10 icons per second over 4 s, about 40 icons are generated.
  /// </summary>
  [SerializeField, Tooltip("アイコンを生成し続ける時間（秒）")] private float kuramaIconGenerationDuration = 4f;
  [SerializeField, Tooltip("アイコンが中央に収束するまでの時間（秒）")] private float kuramaIconCollectDuration = 0.3f;

  // --- 移動（PlayerMovement 由来）---
  public float GetMoveSpeed(int speedLevel)
  {
    switch (speedLevel)
    {
      case 0: return moveSpeedLv1;
      case 1: return moveSpeedLv2;
      case 2: return moveSpeedLv3;
      // Any other level, such as 3 or −1, logs an error and returns the Lv1 speed instead of
      // throwing, so movement still gets a valid value.
      default:
        Debug.LogError($"[PlayerConfig] 範囲外のスピードレベル: {speedLevel}");
        return moveSpeedLv1;
    }
  }

  public float GetAnimSpeed(int speedLevel)
  {
    switch (speedLevel)
    {
      case 0: return animSpeedLv1;
      case 1: return animSpeedLv2;
      case 2: return animSpeedLv3;
      // Uses the same mapping and fallback as GetMoveSpeed, so each level has matching move and
      // animation values; for example, level 1 gives 8 and 0.8.
      default:
        Debug.LogError($"[PlayerConfig] 範囲外のスピードレベル: {speedLevel}");
        return animSpeedLv1;
    }
  }

  /// <summary>
  /// These per-level accessors skip the range check and logging done by GetMoveSpeed and
  /// GetAnimSpeed.
  /// </summary>
  public float MoveSpeedLv1 => moveSpeedLv1;
  public float MoveSpeedLv2 => moveSpeedLv2;
  public float MoveSpeedLv3 => moveSpeedLv3;
  public float AnimSpeedLv1 => animSpeedLv1;
  public float AnimSpeedLv2 => animSpeedLv2;
  public float AnimSpeedLv3 => animSpeedLv3;
  public float BodyHalfWidth => bodyHalfWidth;
  public float SideTailWidth => sideTailWidth;
  public float WallClampBias => wallClampBias;
  public float WallClampBias2 => wallClampBias2;
  public int PositionHistoryMaxCount => positionHistoryMaxCount;

  // --- 通常弾 ---
  public float NormalBulletSpeed => normalBulletSpeed;
  public float ShotInterval => shotInterval;
  public float NormalShotPowerNormal => normalShotPowerNormal;
  public float NormalShotPowerCharge => normalShotPowerCharge;
  public float ChargeDuration => chargeDuration;
  public int ChargeNormalShotNum => chargeNormalShotNum;

  // --- 魂バート・ゲージ ---
  public float Gauge1Speed => gauge1Speed;
  public float Gauge1MinusSpeed => gauge1MinusSpeed;
  public float Gauge2Speed => gauge2Speed;
  public float Gauge2MinusSpeed => gauge2MinusSpeed;
  public float IndicatorRotationSpeed => indicatorRotationSpeed;
  public float FieldColorFadeDuration => fieldColorFadeDuration;
  public float FocusChargeDuration => focusChargeDuration;

  // --- 体力 ---
  public int HealthLimit => healthLimit;
  public float InvincibilityDuration => invincibilityDuration;
  public int InvincibilityBlinkCount => invincibilityBlinkCount;
  public int RequiredStruggleCount => requiredStruggleCount;
  public float BubbleImmunityDuration => bubbleImmunityDuration;
  public float GraceBombTimeWindow => graceBombTimeWindow;
  public float GraceBombTimeScale => graceBombTimeScale;

  // --- ボム・魂バースト ---
  public float KonburstDuration => konburstDuration;
  public int BombMaxNum => bombMaxNum;
  public float BombPower => bombPower;
  public float KonburstThreshold => konburstThreshold;
  public int MaxHakumenClones => maxHakumenClones;

  // --- クラマ演出 ---
  public float KuramaEffectRadius => kuramaEffectRadius;
  public int KuramaIconsPerSecond => kuramaIconsPerSecond;
  public float KuramaIconGenerationDuration => kuramaIconGenerationDuration;
  public float KuramaIconCollectDuration => kuramaIconCollectDuration;
}
