/// <summary>
/// Result objects are numbered from zero, so Max equals nine, the entry count.
/// </summary>
public enum eResultObj : int
{
	RESULT_CANVAS = 0,
	RESULT_IMAGE,
	SOUL_IMAGE,
	SOUL_TEXT,
	HONEG_IMAGE,
	HONEG_PANEL,
	HONEG_TEXT,
	BUTTON,
	KAMIFUBUKI,
	Max
}
