/// <summary>
/// Two half-charge modes: Normal is zero and Saber is one.
/// </summary>
public enum KuchinawaHalfChargeMode
{
    Normal,
    Saber,
}
