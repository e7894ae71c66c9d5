/// <summary>
/// Levels start at one, so Lv1, Lv2 and Lv3 equal 1, 2 and 3.
/// </summary>
public enum eNormalShotLevel
{
	Lv1 = 1,
	Lv2,
	Lv3
}
