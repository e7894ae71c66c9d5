public enum AudioChannel : int
{
    MUSIC = 0,		// BGM
    MUSIC2,		// BGM
    SFX,			// プレイヤ，画面効果
    SFX_ENEMY,		// ステージにいる敵
    ENEMY_SHOT,		// 敵の弾
    SFX_DAMAGE,		// ダメージ音
    SFX_SYSTEM,		// 決定・キャンセルなどの表示系
    SFX_NORMAL_SHOT,
    SFX_CONVERT_SHOT,
    SFX_BOMB,
    SFX_LOOP,
    SFX_LOOP_RAIN,
    SFX_LOOP_WIND,
    SFX_SYSTEM2,	// 決定・キャンセルなどの表示系
    /// <summary>
    /// CHANNEL_MAX is 14, the channel count; keep it last.
    /// </summary>
    CHANNEL_MAX
}
