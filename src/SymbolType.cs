/// <summary>
/// Values are positional: RedHeart 0, Ossan 1, GoldenHeart 2.
/// </summary>
public enum SymbolType
{
    RedHeart,       // 赤色ハート
    Ossan,
    GoldenHeart     // 金色ハート
}
