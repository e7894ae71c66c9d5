/// <summary>
/// ハクメン戦の SE チャンネル（<see cref="AudioChannel"/> の値、int にキャストして PlaySFX に渡す）
/// </summary>
public enum SES : int
{
    MAIN = (int)AudioChannel.SFX_ENEMY,  // 本体・分身の動作音（出現・消滅・瞬間移動・シャッフル）
    SE = (int)AudioChannel.ENEMY_SHOT,   // 弾の発射音
    FIRE = (int)AudioChannel.ENEMY_SHOT, // 炎（コンベア）の点火音
}
