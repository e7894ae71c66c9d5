/*
 * Keeps player bullets of three kinds in static sets so that ReturnOrDestroyAllRegistered can send
 * every live one back at once. Bullets join and leave through the Register and Unregister
 * overloads, which ignore null. Each mass return first copies its set into a reusable snapshot
 * list and loops over the copy, because returning a bullet may call Unregister and change the set
 * mid-loop. Normal bullets go back through their own ReturnToPoolOrDestroy, and the other two
 * kinds through PlayerBulletPoolHelper.Release.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 画面上に残っているプレイヤー系弾を集約して参照するレジストリ。
/// シーン終了（撃破含む）時に一斉返却するために使用する。
/// </summary>
public static class OnScreenPlayerBulletRegistry
{
    /// <summary>
    /// 現在アクティブなNormalBulletの参照集合。
    /// </summary>
    private static readonly HashSet<NormalBullet> activeNormalBullets = new HashSet<NormalBullet>();

    /// <summary>
    /// 現在アクティブなコンバート弾の参照集合。
    /// </summary>
    private static readonly HashSet<PlayerAttack_ConvertBullet> activeConvertBullets = new HashSet<PlayerAttack_ConvertBullet>();

    /// <summary>
    /// 現在アクティブな極束弾の参照集合。
    /// </summary>
    private static readonly HashSet<PlayerAttack_Konburst> activeKonburstBullets = new HashSet<PlayerAttack_Konburst>();

    /// <summary>
    /// 消滅処理中に列挙対象を安定させるためのスナップショット配列。
    /// </summary>
    private static readonly List<NormalBullet> normalBulletSnapshot = new List<NormalBullet>();
    /// <summary>
    /// These lists are static and reused, so once they have grown a mass return allocates no new
    /// list.
    /// </summary>
    private static readonly List<PlayerAttack_ConvertBullet> convertBulletSnapshot = new List<PlayerAttack_ConvertBullet>();
    private static readonly List<PlayerAttack_Konburst> konburstBulletSnapshot = new List<PlayerAttack_Konburst>();

    /// <summary>
    /// 通常プレイヤー弾をレジストリに登録する。
    /// 発射直後に呼び出し、シーン終了時に確実に回収できるようにする。
    /// </summary>
    public static void Register(NormalBullet bullet)
    {
        if (bullet != null)
        {
            // HashSet.Add leaves the set unchanged if the bullet is already registered.
            activeNormalBullets.Add(bullet);
        }
    }

    /// <summary>
    /// 通常プレイヤー弾をレジストリから登録解除する。
    /// 着弾時・自然消滅時・プール返却時に呼び出す。
    /// </summary>
    public static void Unregister(NormalBullet bullet)
    {
        if (bullet != null)
        {
            // Removing a bullet that was never registered does nothing.
            activeNormalBullets.Remove(bullet);
        }
    }

    /// <summary>
    /// コンバート弾をレジストリに登録する。
    /// </summary>
    public static void Register(PlayerAttack_ConvertBullet bullet)
    {
        if (bullet != null)
        {
            activeConvertBullets.Add(bullet);
        }
    }

    /// <summary>
    /// コンバート弾をレジストリから登録解除する。
    /// </summary>
    public static void Unregister(PlayerAttack_ConvertBullet bullet)
    {
        if (bullet != null)
        {
            activeConvertBullets.Remove(bullet);
        }
    }

    /// <summary>
    /// 極束弾をレジストリに登録する。
    /// </summary>
    public static void Register(PlayerAttack_Konburst bullet)
    {
        if (bullet != null)
        {
            activeKonburstBullets.Add(bullet);
        }
    }

    /// <summary>
    /// 極束弾をレジストリから登録解除する。
    /// </summary>
    public static void Unregister(PlayerAttack_Konburst bullet)
    {
        if (bullet != null)
        {
            activeKonburstBullets.Remove(bullet);
        }
    }

    /// <summary>
    /// レジストリに登録されている全プレイヤー系弾をプールへ返却する。
    /// シーン終了・クリア・ゲームオーバー時に呼び出す。
    /// </summary>
    public static void ReturnOrDestroyAllRegistered()
    {
        // Runs the three kinds in order: normal, then convert, then konburst. Each kind is copied
        // and released on its own.
        ReturnAllNormalBullets();
        ReturnAllConvertBullets();
        ReturnAllKonburstBullets();
    }

    /// <summary>
    /// 全NormalBulletをレジストリから回収する。
    /// </summary>
    private static void ReturnAllNormalBullets()
    {
        // The copy comes first because changing the HashSet while enumerating it throws
        // InvalidOperationException.
        CopyActiveNormalBullets(normalBulletSnapshot);
        for (int i = 0; i < normalBulletSnapshot.Count; i++)
        {
            NormalBullet b = normalBulletSnapshot[i];
            // Unity's null comparison also skips objects that have been destroyed.
            if (b != null)
            {
                b.ReturnToPoolOrDestroy();
            }
        }
    }

    /// <summary>
    /// 全コンバート弾をレジストリから回収する。
    /// </summary>
    private static void ReturnAllConvertBullets()
    {
        CopyActiveConvertBullets(convertBulletSnapshot);
        for (int i = 0; i < convertBulletSnapshot.Count; i++)
        {
            PlayerAttack_ConvertBullet b = convertBulletSnapshot[i];
            if (b != null)
            {
                // Release returns the object to its pool if it can, and destroys it otherwise.
                PlayerBulletPoolHelper.Release(b.gameObject);
            }
        }
    }

    /// <summary>
    /// 全極束弾をレジストリから回収する。
    /// </summary>
    private static void ReturnAllKonburstBullets()
    {
        CopyActiveKonburstBullets(konburstBulletSnapshot);
        for (int i = 0; i < konburstBulletSnapshot.Count; i++)
        {
            PlayerAttack_Konburst b = konburstBulletSnapshot[i];
            if (b != null)
            {
                PlayerBulletPoolHelper.Release(b.gameObject);
            }
        }
    }

    /// <summary>
    /// 現在アクティブな通常プレイヤー弾を外部列挙用リストへ複製する。
    /// </summary>
    private static void CopyActiveNormalBullets(List<NormalBullet> destination)
    {
        // Cleared first so that entries from the previous run are dropped.
        destination.Clear();
        foreach (NormalBullet bullet in activeNormalBullets)
        {
            // Destroyed entries compare equal to null and are left out of the copy, though they
            // remain in the set.
            if (bullet != null)
            {
                destination.Add(bullet);
            }
        }
    }

    /// <summary>
    /// 現在アクティブなコンバート弾を外部列挙用リストへ複製する。
    /// </summary>
    private static void CopyActiveConvertBullets(List<PlayerAttack_ConvertBullet> destination)
    {
        destination.Clear();
        foreach (PlayerAttack_ConvertBullet bullet in activeConvertBullets)
        {
            if (bullet != null)
            {
                destination.Add(bullet);
            }
        }
    }

    /// <summary>
    /// 現在アクティブな極束弾を外部列挙用リストへ複製する。
    /// </summary>
    private static void CopyActiveKonburstBullets(List<PlayerAttack_Konburst> destination)
    {
        destination.Clear();
        foreach (PlayerAttack_Konburst bullet in activeKonburstBullets)
        {
            if (bullet != null)
            {
                destination.Add(bullet);
            }
        }
    }
}
