using UnityEngine.InputSystem;

/// <summary>
/// Select_Convert シーンのコントローラが実装するインターフェース。
/// </summary>
public interface ISelectConvertSceneController
{
    /// <summary>Select_Convert の PlayerInput。未割り当ての新規プレイヤー検出に使用。</summary>
    PlayerInput SelectPlayerInput { get; }

    /// <summary>現在 Select_Convert で選択している項目（0=Type, 1=SE, 2=BGM）</summary>
    int MenuIndex { get; }
}
