/// <summary>
/// SE の再生カテゴリ（<see cref="AudioChannel"/> の値、PlaySFX(SE_Category, SEKama_Players) でチャンネルとして使う）
/// </summary>
public enum SE_Category : int
{
    Player = (int)AudioChannel.SFX_CONVERT_SHOT,  // プレイヤーの魂バート溜め（妖術ショットと同じチャンネル）
    System = (int)AudioChannel.SFX_SYSTEM,        // 決定・キャンセルなどの表示系
}
