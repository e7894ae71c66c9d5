using UnityEngine;

/// <summary>
/// コンバートショット撃ち分け用のストラテジーインターフェース
/// </summary>
public interface IConvertShotStrategy
{
    /// <param name="isFocusShot">フォーカス撃ち（下方向）の場合に true。Tsukumo 等で直線弾に移行する用途で渡す。</param>
    /// <param name="focusFireDir">フォーカス撃ち時の発射方向（ホーミング方向に沿った向き）。Tsukumo 等で scale・RotationZ に使用。</param>
    void Execute(PlayerShotManager shotManager, bool isFullPower, bool flipY, bool isFocusShot = false, Vector3 focusFireDir = default);
}
