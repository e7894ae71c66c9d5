/// <summary>
/// TOP is zero and BOTTOM one, so Max equals two, the entry count.
/// </summary>
public enum Frame
{
    TOP,
    BOTTOM,
    Max
}
