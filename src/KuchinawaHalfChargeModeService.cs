using UnityEngine;

/// <summary>
/// クチナワの半溜めモード（通常・セイバー）の切り替え窓口。
/// 半溜め（セイバー斬撃）が出ている間に頼まれた切り替えは KuchinawaHalfChargeModeState.PendingMode に置き、
/// 半溜めが終わったとき（KuchinawaShotStrategy が ApplyPendingMode を呼ぶ）に反映する。
/// </summary>
public static class KuchinawaHalfChargeModeService
{
    /// <summary>
    /// 半溜めが使用中か（PlayerShotManager が数えているセイバー斬撃の数で判定）。プレイヤーがいなければ使用中ではない
    /// </summary>
    public static bool IsHalfChargeInUse
    {
        get
        {
            PlayerShotManager shotManager = PlayerAccess.GetShotManager();
            return shotManager != null && shotManager.ActiveKuchinawaHalfChargeCount > 0;
        }
    }

    /// <summary>
    /// セイバーモードを解除し、モードをセイバーにする
    /// </summary>
    /// <param name="applyImmediately">RequestMode と同じ</param>
    public static void UnlockWithSaberDefault(bool applyImmediately)
    {
        KuchinawaHalfChargeModeState.IsUnlocked = true;
        RequestMode(KuchinawaHalfChargeMode.Saber, applyImmediately);
    }

    /// <summary>
    /// 半溜めモードの切り替えを頼む
    /// </summary>
    /// <param name="mode">切り替え先（未解除の間は Normal だけ受け付ける）</param>
    /// <param name="applyImmediately">true: 半溜めが使用中でなければすぐ切り替える。false、または使用中: 適用待ちにして、次に半溜めが終わるか次の半溜めを撃つときに切り替える</param>
    public static void RequestMode(KuchinawaHalfChargeMode mode, bool applyImmediately)
    {
        if (mode == KuchinawaHalfChargeMode.Saber && !KuchinawaHalfChargeModeState.IsUnlocked)
        {
            Debug.LogWarning("クチナワ半チャージのSaberモードは未解除のため切り替えられません。");
            return;
        }

        if (applyImmediately && !IsHalfChargeInUse)
        {
            Apply(mode);
            return;
        }

        // Asking for the mode that is already active cancels an earlier pending request rather
        // than queueing a switch that would change nothing.
        if (mode == KuchinawaHalfChargeModeState.ActiveMode)
        {
            KuchinawaHalfChargeModeState.PendingMode = null;
            return;
        }

        KuchinawaHalfChargeModeState.PendingMode = mode;
    }

    /// <summary>
    /// 適用待ちのモードがあれば反映する。半溜めがまだ使用中なら何もしない（最後の半溜めが終わったときに呼ばれる）
    /// </summary>
    public static void ApplyPendingMode()
    {
        if (!KuchinawaHalfChargeModeState.PendingMode.HasValue || IsHalfChargeInUse)
        {
            return;
        }

        Apply(KuchinawaHalfChargeModeState.PendingMode.Value);
    }

    private static void Apply(KuchinawaHalfChargeMode mode)
    {
        KuchinawaHalfChargeModeState.ActiveMode = mode;
        KuchinawaHalfChargeModeState.PendingMode = null;
        Debug.Log($"クチナワ半チャージモード: {mode}");
    }
}
