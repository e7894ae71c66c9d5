/// <summary>
/// SE の種類ごとの再生チャンネル（<see cref="AudioChannel"/> の値、int のまま PlaySFX に渡せる）
/// </summary>
public static class SfxCategory
{
    /// <summary>クチナワの妖術（蛇ビット）。妖術ショットと同じチャンネル</summary>
    public const int Kuchinawa = (int)AudioChannel.SFX_CONVERT_SHOT;

    /// <summary>ボスのボイス（会話イベントでテキスト送り時に止める）。ステージにいる敵のチャンネル</summary>
    public const int BossVoice = (int)AudioChannel.SFX_ENEMY;

    /// <summary>ボスのボイス 2 つ目。敵の弾のチャンネル</summary>
    public const int BossVoice2 = (int)AudioChannel.ENEMY_SHOT;

    /// <summary>ボスのボイス 3 つ目。ダメージ音のチャンネル</summary>
    public const int BossVoice3 = (int)AudioChannel.SFX_DAMAGE;

    /// <summary>決定音や会話イベントの演出 SE などの表示系</summary>
    public const int System = (int)AudioChannel.SFX_SYSTEM;
}
