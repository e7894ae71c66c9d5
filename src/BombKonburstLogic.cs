/*
 * Keeps the bomb stock and works out konburst gauge gains. The count is clamped to bombMaxNum, and
 * every change made through AddBomb, TryConsumeBomb or TrySetBombNum is written to the bound
 * PlayerRuntimeState via PlayerInfoStateSync. The gauge and power lookups read the current shot
 * type from that same state and fetch its stats from ConvertShotData. Bind supplies the maximum
 * that SyncInfiniteBomb and the clamps read, so it belongs before them.
 */
using UnityEngine;

/// <summary>
/// ボム数と魂鎮ゲージ増減量計算を担当するロジックです。
/// </summary>
public class BombKonburstLogic
{
    /// <summary>
    /// A full KURAMA hit gets a tenth of the base amount; for example, gaugeIncreaseAmount 5 gives
    /// 0.5.
    /// </summary>
    private const float KuramaFullChargeGaugeDivisor = 10f;
    /// <summary>
    /// A non-full hit for shot types without their own rule gets half the base amount; for example,
    /// 5 gives 2.5.
    /// </summary>
    private const float HalfHitGaugeDivisor = 2f;

    private ConvertShotData convertShotData;
    private int bombMaxNum;
    private float bombPower;
    private int bombNum;
    private bool canBomb;
    private bool isInfiniteBomb;
    /// <summary>
    /// This state is read for the current shot type and written with each bomb count change.
    /// </summary>
    private PlayerRuntimeState runtimeState;

    public void BindRuntimeState(PlayerRuntimeState state)
    {
        runtimeState = state;
    }

    /// <summary>
    /// 魂鎮・ボム計算で使う参照と上限値をバインドする。
    /// </summary>
    public void Bind(ConvertShotData shotData, int maxBombCount, float bombPowerPerShot)
    {
        convertShotData = shotData;
        bombMaxNum = maxBombCount;
        bombPower = bombPowerPerShot;
    }

    /// <summary>
    /// 保存済みのボム数で初期化する。
    /// </summary>
    public void InitializeBombCount(int savedBombCount)
    {
        // There is no range check and no sync here; a value above bombMaxNum stays until AddBomb
        // pulls it down to the maximum.
        bombNum = savedBombCount;
    }

    /// <summary>
    /// ボム使用可否を設定する。
    /// </summary>
    public void SetCanBomb(bool canUseBomb)
    {
        canBomb = canUseBomb;
    }

    /// <summary>
    /// 無限ボム設定を適用する。
    /// </summary>
    public void SyncInfiniteBomb(bool infiniteBombEnabled)
    {
        isInfiniteBomb = infiniteBombEnabled;
        // Turning infinite mode on refills the stock to the maximum, while turning it off leaves
        // the count as it is.
        if (isInfiniteBomb)
        {
            bombNum = bombMaxNum;
        }
    }

    /// <summary>
    /// ボムを1つ追加し、現在のボム数を返す。
    /// </summary>
    public int AddBomb()
    {
        // The else branch also lowers a count that is above the maximum down to bombMaxNum.
        if (bombNum < bombMaxNum)
        {
            bombNum++;
        }
        else
        {
            bombNum = bombMaxNum;
        }

        PlayerInfoStateSync.SetBombCount(runtimeState, bombNum);
        return bombNum;
    }

    /// <summary>
    /// ボムを1つ消費する。消費できた場合は true。
    /// </summary>
    public bool TryConsumeBomb(bool isDebugInfiniteBombActive)
    {
        // False comes only when both flags are set, and then the count is neither changed nor
        // synced.
        if (isDebugInfiniteBombActive && isInfiniteBomb)
        {
            return false;
        }

        // An empty stock stays at 0 and the method still returns true.
        if (bombNum > 0)
        {
            bombNum--;
        }
        else
        {
            bombNum = 0;
        }

        PlayerInfoStateSync.SetBombCount(runtimeState, bombNum);
        return true;
    }

    /// <summary>
    /// 魂鎮ゲージに加算する量を計算し、可否を返す。
    /// </summary>
    public bool TryCalculateGaugeIncrease(bool full, bool isInfiniteKonBurst, out float increase)
    {
        increase = 0f;

        // Infinite konburst or missing shot data means no gain, so the caller sees false with
        // increase left at 0.
        if (isInfiniteKonBurst || convertShotData == null)
        {
            return false;
        }

        ConvertShotData.ShotStats stats = convertShotData.GetStats(PlayerInfoStateSync.GetConvertShotType(runtimeState));
        if (stats == null)
        {
            return false;
        }

        increase = CalculateGaugeIncrease(full, PlayerInfoStateSync.GetConvertShotType(runtimeState), stats);
        return true;
    }

    /// <summary>
    /// 現在の魂鎮ショット設定での魂鎮強度を返す。
    /// </summary>
    public float GetKonburstShotPower()
    {
        if (convertShotData == null)
        {
            return 0f;
        }

        ConvertShotData.ShotStats stats = convertShotData.GetStats(PlayerInfoStateSync.GetConvertShotType(runtimeState));
        if (stats == null)
        {
            return 0f;
        }

        return stats.konburstPower;
    }

    /// <summary>
    /// ワダツミショットの赤ハート回復量設定を返す。
    /// </summary>
    public int GetWadatsumiHealOnRedHeart()
    {
        if (convertShotData == null)
        {
            return 0;
        }

        // The heal value exists only on WadatsumiShotStats; a missing entry or a different stats
        // type yields 0.
        ConvertShotData.WadatsumiShotStats wadatsumiStats = convertShotData.GetStats(SHOT_TYPE.WADATSUMI) as ConvertShotData.WadatsumiShotStats;
        if (wadatsumiStats == null)
        {
            return 0;
        }

        return wadatsumiStats.healOnRedHeart;
    }

    /// <summary>
    /// 現在のボム数を返す。
    /// </summary>
    public int GetBombNum()
    {
        return bombNum;
    }

    /// <summary>
    /// 最大ボム数を返す。
    /// </summary>
    public int GetBombMaxNum()
    {
        return bombMaxNum;
    }

    /// <summary>
    /// ボム強度を返す。
    /// </summary>
    public float GetBombPower()
    {
        return bombPower;
    }

    /// <summary>
    /// ボム使用可否を返す。
    /// </summary>
    public bool GetCanBomb()
    {
        return canBomb;
    }

    /// <summary>
    /// ボム数を指定値に変更する。
    /// </summary>
    public bool TrySetBombNum(int num)
    {
        // The accepted range is 0 to bombMaxNum inclusive; a rejected value leaves both the count
        // and the runtime state untouched.
        if (num < 0 || num > bombMaxNum)
        {
            Debug.LogError($"bombNumに範囲外の値({num})が設定されようとしました。");
            return false;
        }

        bombNum = num;
        PlayerInfoStateSync.SetBombCount(runtimeState, bombNum);
        return true;
    }

    private static float CalculateGaugeIncrease(bool full, SHOT_TYPE shotType, ConvertShotData.ShotStats stats)
    {
        if (shotType == SHOT_TYPE.KURAMA)
        {
            if (!full)
            {
                return stats.gaugeIncreaseAmount;
            }

            return stats.gaugeIncreaseAmount / KuramaFullChargeGaugeDivisor;
        }

        if (shotType == SHOT_TYPE.KUCHINAWA)
        {
            // If the stats for KUCHINAWA aren't the Kuchinawa subtype, the code falls through to
            // the generic half or full rule below.
            ConvertShotData.KuchinawaShotStats kuchinawaStats = stats as ConvertShotData.KuchinawaShotStats;
            if (kuchinawaStats != null)
            {
                if (full)
                {
                    return kuchinawaStats.gaugeIncreaseAmount;
                }

                // Every half-charge mode other than Saber uses the normal half-charge amount.
                if (KuchinawaHalfChargeModeState.ActiveMode != KuchinawaHalfChargeMode.Saber)
                {
                    return kuchinawaStats.halfChargeGaugeIncreaseNormal;
                }

                return kuchinawaStats.halfChargeGaugeIncreaseSaber;
            }
        }

        if (!full)
        {
            return stats.gaugeIncreaseAmount / HalfHitGaugeDivisor;
        }

        return stats.gaugeIncreaseAmount;
    }
}
