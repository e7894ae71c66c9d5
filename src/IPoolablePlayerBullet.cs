/// <summary>
/// プールで利用されるプレイヤー弾共通インターフェース
/// </summary>
public interface IPoolablePlayerBullet
{
    /// <summary>プール取り出し時に状態を初期化</summary>
    void OnSpawnedFromPool();

    /// <summary>プール返却時に状態を初期化</summary>
    void OnReturnedToPool();
}
