/*
 * Static flag for the low-spec quality profile, with an event raised only when the value actually
 * changes.
 */
using System;

/// <summary>
/// 低スペック用の画質プロファイルが有効か。切り替わったら通知する。
/// </summary>
public static class LowSpecQualityBootstrap
{
    public static bool IsLowSpecProfileActive { get; private set; }

    public static event Action<bool> LowSpecProfileChanged;

    /// <summary>低スペック用プロファイルを切り替える</summary>
    public static void SetLowSpecProfile(bool useLowSpecProfile)
    {
        // Setting the same value again returns here, so listeners never get a repeated
        // notification.
        if (IsLowSpecProfileActive == useLowSpecProfile)
        {
            return;
        }

        IsLowSpecProfileActive = useLowSpecProfile;
        LowSpecProfileChanged?.Invoke(useLowSpecProfile);
    }
}
