public enum BULLET_TYPE : int
{
	// SNIPE
	Snipe_Normal = 0,		// 通常
	/// <summary>
	/// Implicit 1-4; a fifth Snipe entry would silently duplicate Wildly_Normal's 5.
	/// </summary>
	Snipe_RotationL,		// 回転弾L
	Snipe_RotationR,		// 回転弾R
	Snipe_Long,				// 長い弾型
	Snipe_Big,				// 大玉弾型
	// WILDLY
	Wildly_Normal = 5,		// 通常
	/// <summary>
	/// Implicit 6-9; adding one here would collide with Convergence_Big at 10.
	/// </summary>
	Wildly_RotationL,		// 回転弾L
	Wildly_RotationR,		// 回転弾R
	Wildly_Long,			// 長い弾型
	Wildly_Big,				// 大玉弾型
	// CONVERGENCE
	Convergence_Big = 10,	// 大玉弾型
	// DOUJI
	Douji_Gimmick_Top = 11,			// ギミック上
	/// <summary>
	/// From here every value is explicit and contiguous up to 41.
	/// </summary>
	Douji_Gimmick_Bottom = 12,		// ギミック下
	Douji_Gimmick_Left = 13,		// ギミック左
	Douji_Gimmick_Right = 14,		// ギミック右
	Douji_Warning_VIOLET = 15,		// 予告弾
	Douji_Warning_RED = 16,			// 着弾弾
	Douji_Berserk_Bullet = 17,		// 通常狂気弾
	Douji_DangerLine_Top = 18,
	Douji_DangerLine_Bottom = 19,
	Douji_DangerLine_Left = 20,
	Douji_DangerLine_Right = 21,
	// TSUKUMO
	Tsukumo_Gimmick_Top = 22,		// ギミック上
	Tsukumo_Gimmick_Bottom = 23,	// ギミック下
	Tsukumo_Gimmick_Left = 24,		// ギミック左
	Tsukumo_Gimmick_Right = 25,		// ギミック右
	Tsukumo_Gimmick = 26,
	Tsukumo_Fireworks_Bullet = 27,	// 通常花火弾
	Tsukumo_Berserk_Bullet = 28,	// 通常狂気弾
	// KUCHINAWA
	Stage04_PenLightBullet_A = 29,
	Stage04_PenLightBullet_B = 30,
	Stage04_PenLightBullet_C = 31,
	Stage04_PenLightBullet_D = 32,
	// KURAMA
	Kurama_Berserk_Bullet = 33,
	/// <summary>
	/// The seven sound bullets take consecutive values 34-40.
	/// </summary>
	Kurama_Sound_Bullet01 = 34,
	Kurama_Sound_Bullet02 = 35,
	Kurama_Sound_Bullet03 = 36,
	Kurama_Sound_Bullet04 = 37,
	Kurama_Sound_Bullet05 = 38,
	Kurama_Sound_Bullet06 = 39,
	Kurama_Sound_Bullet07 = 40,
	// WADATSUMI
	Kame_Fire_Bullet = 41,
}
