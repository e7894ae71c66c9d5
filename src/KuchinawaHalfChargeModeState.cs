/// <summary>
/// クチナワの半溜めモード（通常・セイバー）の現在値。
/// 書き換えは KuchinawaHalfChargeModeService を通す（解除・適用待ちの扱いをそこでまとめる）。
/// </summary>
public static class KuchinawaHalfChargeModeState
{
    /// <summary>セイバーモードが解除済みか。未解除の間は Normal 固定</summary>
    public static bool IsUnlocked { get; set; } = false;

    public static KuchinawaHalfChargeMode ActiveMode { get; set; } = KuchinawaHalfChargeMode.Normal;

    /// <summary>
    /// 半溜めの使用中に頼まれたモード。使用中は切り替えず、半溜めが終わったときに ActiveMode へ移す。
    /// 適用待ちがなければ null
    /// </summary>
    public static KuchinawaHalfChargeMode? PendingMode { get; set; } = null;
}
