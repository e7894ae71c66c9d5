/// <summary>
/// Unlike eNormalShotLevel, Lv1 is zero here, so Max equals three, the level count.
/// </summary>
public enum eSpeedLevel
{
	Lv1 = 0,
	Lv2,
	Lv3,
	Max
}
