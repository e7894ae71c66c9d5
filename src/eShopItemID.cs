/// <summary>
/// Shop items are numbered from zero, so Max equals seven, the item count.
/// </summary>
public enum eShopItemID
{
    RedHeart,
    DoubleupHeart,
    GoldHeart,
    HoneGBomb,
    Powerup,
    Speedup,
    Shield,
    Max
}
