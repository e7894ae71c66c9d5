/// <summary>
/// ハクメン戦で使う弾の種類（EnemyManager の弾プレハブリストの番号、<see cref="BULLET_TYPE"/> と同じ並び）
/// </summary>
public enum BulletType : int
{
    Normal = (int)BULLET_TYPE.Snipe_Normal,      // 分身の3WAY狙い撃ち
    Normal_Big = (int)BULLET_TYPE.Snipe_Big,     // 分身の渦巻き弾幕（大玉）
    Wildly_Big = (int)BULLET_TYPE.Wildly_Big,    // 本体のばらまき弾幕（大玉）
}
