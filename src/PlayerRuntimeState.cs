/*
 * Keeps the player's persistent stats in a plain object and mirrors them to PlayerInfoManager's
 * static fields. PlayerRuntimeState only stores values and raises OnStateChanged when
 * NotifyChanged is called; its property setters do not notify. PlayerInfoStateSync copies the
 * whole set in either direction. Its per-field setters write both the state (then notify) and the
 * global field, while its getters fall back to the global field when there is no state.
 * SyncFacadesToRuntimeState pulls current values from the player's components before a push.
 */
using System;

/// <summary>
/// 自機の実行時状態。PlayerInfoManager の各フィールドと同期する。
/// </summary>
public class PlayerRuntimeState
{
    public int MaxHealth { get; set; }

    public int CurrentHealth { get; set; }

    public int BombCount { get; set; }

    public int ShotLevel { get; set; }

    public int SpeedLevel { get; set; }

    public bool IsShielded { get; set; }

    public SHOT_TYPE ConvertShotType { get; set; }

    public event Action OnStateChanged;

    /// <summary>
    /// Health starts full, with CurrentHealth equal to MaxHealth, and listeners get one
    /// notification after all fields are set.
    /// </summary>
    public void ApplyDefaults()
    {
        MaxHealth = PlayerInfoManager.DEFAULT_MAXHP;
        CurrentHealth = PlayerInfoManager.DEFAULT_MAXHP;
        BombCount = PlayerInfoManager.DEFAULT_BOMBNUM;
        ShotLevel = PlayerInfoManager.DEFAULT_SHOT_LV;
        SpeedLevel = PlayerInfoManager.DEFAULT_SPEED_LV;
        IsShielded = PlayerInfoManager.DEFAULT_IS_SHIELD;
        ConvertShotType = SHOT_TYPE.DOUJI;
        NotifyChanged();
    }

    public void NotifyChanged()
    {
        OnStateChanged?.Invoke();
    }
}

/// <summary>
/// PlayerInfoManager とのブリッジ。
/// </summary>
public static class PlayerInfoStateSync
{
    /// <summary>
    /// シーン遷移中に PlayerRoot が破棄されるとき、不正値で PlayerInfoManager が上書きされないよう抑止する。
    /// </summary>
    public static bool SuppressPushToGlobalOnDestroy { get; set; }

    /// <summary>
    /// A null state is ignored; otherwise every field is overwritten from the global store and one
    /// change notification follows.
    /// </summary>
    public static void RestoreFromGlobal(PlayerRuntimeState state)
    {
        if (state == null)
        {
            return;
        }

        state.MaxHealth = PlayerInfoManager.g_MAXHP;
        state.CurrentHealth = PlayerInfoManager.g_CURRENTHP;
        state.BombCount = PlayerInfoManager.g_BOMBNUM;
        state.ShotLevel = PlayerInfoManager.g_SHOT_LV;
        state.SpeedLevel = PlayerInfoManager.g_SPEED_LV;
        state.IsShielded = PlayerInfoManager.g_IS_SHIELD;
        state.ConvertShotType = PlayerInfoManager.g_CONVERTSHOT;
        state.NotifyChanged();
    }

    public static void PushToGlobal(PlayerRuntimeState state)
    {
        if (state == null)
        {
            return;
        }

        // The g_KONNUM argument is passed its own current value, so that field is left as it was;
        // the state does not track it.
        PlayerInfoManager.SetInfo(
            state.MaxHealth,
            state.CurrentHealth,
            PlayerInfoManager.g_KONNUM,
            state.BombCount,
            state.ShotLevel,
            state.SpeedLevel,
            state.IsShielded);
        // ConvertShotType is not among SetInfo's arguments, so it is written to its global field
        // separately.
        PlayerInfoManager.g_CONVERTSHOT = state.ConvertShotType;
    }

    /// <summary>
    /// Getters read the state when present and use the global field only when state is null.
    /// </summary>
    public static int GetSpeedLevel(PlayerRuntimeState state)
    {
        return state != null ? state.SpeedLevel : PlayerInfoManager.g_SPEED_LV;
    }

    /// <summary>
    /// Setters write the global field even with a null state, so callers without a PlayerRoot still
    /// update it.
    /// </summary>
    public static void SetSpeedLevel(PlayerRuntimeState state, int level)
    {
        if (state != null)
        {
            state.SpeedLevel = level;
            state.NotifyChanged();
        }

        PlayerInfoManager.g_SPEED_LV = level;
    }

    public static int GetShotLevel(PlayerRuntimeState state)
    {
        return state != null ? state.ShotLevel : PlayerInfoManager.g_SHOT_LV;
    }

    public static void SetShotLevel(PlayerRuntimeState state, int level)
    {
        if (state != null)
        {
            state.ShotLevel = level;
            state.NotifyChanged();
        }

        PlayerInfoManager.g_SHOT_LV = level;
    }

    public static int GetBombCount(PlayerRuntimeState state)
    {
        return state != null ? state.BombCount : PlayerInfoManager.g_BOMBNUM;
    }

    public static void SetBombCount(PlayerRuntimeState state, int count)
    {
        if (state != null)
        {
            state.BombCount = count;
            state.NotifyChanged();
        }

        PlayerInfoManager.g_BOMBNUM = count;
    }

    public static int GetMaxHealth(PlayerRuntimeState state)
    {
        return state != null ? state.MaxHealth : PlayerInfoManager.g_MAXHP;
    }

    public static int GetCurrentHealth(PlayerRuntimeState state)
    {
        return state != null ? state.CurrentHealth : PlayerInfoManager.g_CURRENTHP;
    }

    /// <summary>
    /// Health and max are set together, so the single notification sees a consistent pair.
    /// </summary>
    public static void SetCurrentHealth(PlayerRuntimeState state, int health, int maxHealth)
    {
        if (state != null)
        {
            state.CurrentHealth = health;
            state.MaxHealth = maxHealth;
            state.NotifyChanged();
        }

        PlayerInfoManager.g_CURRENTHP = health;
        PlayerInfoManager.g_MAXHP = maxHealth;
    }

    public static bool GetIsShielded(PlayerRuntimeState state)
    {
        return state != null ? state.IsShielded : PlayerInfoManager.g_IS_SHIELD;
    }

    public static void SetIsShielded(PlayerRuntimeState state, bool isShielded)
    {
        if (state != null)
        {
            state.IsShielded = isShielded;
            state.NotifyChanged();
        }

        PlayerInfoManager.g_IS_SHIELD = isShielded;
    }

    /// <summary>
    /// Unlike the other getters, the global field wins here: a differing state value is overwritten
    /// silently, without NotifyChanged.
    /// </summary>
    public static SHOT_TYPE GetConvertShotType(PlayerRuntimeState state)
    {
        SHOT_TYPE current = PlayerInfoManager.g_CONVERTSHOT;
        if (state != null && state.ConvertShotType != current)
        {
            state.ConvertShotType = current;
        }

        return current;
    }

    public static void SetConvertShotType(PlayerRuntimeState state, SHOT_TYPE convertShotType)
    {
        if (state != null)
        {
            state.ConvertShotType = convertShotType;
            state.NotifyChanged();
        }

        PlayerInfoManager.g_CONVERTSHOT = convertShotType;
    }

    /// <summary>
    /// Only components that report themselves initialized contribute, and the others leave the
    /// state's existing value. Each setter also writes the global field and raises a notification,
    /// so a full sync can fire up to six OnStateChanged calls.
    /// </summary>
    public static void SyncFacadesToRuntimeState(UnityEngine.GameObject playerObject, PlayerRuntimeState state)
    {
        if (playerObject == null || state == null)
        {
            return;
        }

        PlayerHealth health = playerObject.GetComponent<PlayerHealth>();
        if (health != null && health.IsHealthInitialized)
        {
            SetCurrentHealth(state, health.GetCurrentHealth(), health.GetCurrentMaxHealth());
            SetIsShielded(state, health.GetIsShielded());
        }

        PlayerShotManager shotManager = playerObject.GetComponent<PlayerShotManager>();
        if (shotManager != null && shotManager.IsShotLogicInitialized)
        {
            SetShotLevel(state, shotManager.GetNormalShotLevel());
        }

        PlayerMovement movement = playerObject.GetComponent<PlayerMovement>();
        if (movement != null && movement.IsMovementLogicInitialized)
        {
            SetSpeedLevel(state, movement.GetSpeedLevel());
        }

        PlayerBombManager bombManager = playerObject.GetComponent<PlayerBombManager>();
        if (bombManager != null && bombManager.IsBombInitialized)
        {
            SetBombCount(state, bombManager.GetBombNum());
        }

        // The global convert type is copied into the state, so the following PushToGlobal writes
        // it back unchanged.
        SetConvertShotType(state, PlayerInfoManager.g_CONVERTSHOT);
    }
}
