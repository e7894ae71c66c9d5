/// <summary>
/// クラマ戦の SE チャンネル（<see cref="AudioChannel"/> の値、int にキャストして PlaySFX / Stop に渡す）
/// </summary>
public enum eSoundType : int
{
    SFX_BULLET_FIRE = (int)AudioChannel.ENEMY_SHOT,      // 弾の発射音
    /// <summary>
    /// 得点表示のドラムロールは発射音と同じチャンネルで鳴らす
    /// （SFX_BULLET_FIRE を Stop してからカーン音を鳴らすので、止める側と同じ値にしておく）
    /// </summary>
    SFX_POINT_DISPLAY = (int)AudioChannel.ENEMY_SHOT,
}
