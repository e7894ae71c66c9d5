/*
 * Keeps a static set of DragonBulletHealth objects that callers register and unregister, and
 * copies the non-null ones into a caller's list on request.
 */
using System.Collections.Generic;

public static class ActiveDragonBulletRegistry
{
    /// <summary>
    /// As a set, registering one bullet twice keeps a single entry.
    /// </summary>
    private static readonly HashSet<DragonBulletHealth> activeDragonBullets = new HashSet<DragonBulletHealth>();

    public static void Register(DragonBulletHealth dragonBullet)
    {
        if (dragonBullet != null)
        {
            activeDragonBullets.Add(dragonBullet);
        }
    }

    public static void Unregister(DragonBulletHealth dragonBullet)
    {
        if (dragonBullet != null)
        {
            activeDragonBullets.Remove(dragonBullet);
        }
    }

    public static int CopyActiveDragonBullets(List<DragonBulletHealth> destination)
    {
        // Clearing first makes the returned count equal the number copied.
        destination.Clear();
        foreach (var dragonBullet in activeDragonBullets)
        {
            if (dragonBullet != null)
            {
                destination.Add(dragonBullet);
            }
        }

        return destination.Count;
    }
}
