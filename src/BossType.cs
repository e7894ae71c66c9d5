/// <summary>
/// Boss IDs start at Douji (0), so Max equals six, the boss count.
/// </summary>
public enum BossType
{
    Douji = 0,
    Tsukumo = 1,
    Kuchinawa = 2,
    Kurama,
    Wadatsumi,
    Hakumen,
    Max,
}
