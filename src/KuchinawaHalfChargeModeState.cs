/// <summary>
/// クチナワの半溜めモード（通常・セイバー）の現在値。
/// </summary>
public static class KuchinawaHalfChargeModeState
{
    public static KuchinawaHalfChargeMode ActiveMode { get; set; } = KuchinawaHalfChargeMode.Normal;
}
