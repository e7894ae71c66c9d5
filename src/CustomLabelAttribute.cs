/*
 * PropertyAttribute that stores an Inspector display name in label, set once by the constructor.
 */
using UnityEngine;

// インスペクターでの表示名を差し替える属性クラス
public class CustomLabelAttribute : PropertyAttribute
{
    public string label; // 表示するラベルテキスト

    // コンストラクタ: 表示名を受け取る
    public CustomLabelAttribute(string label)
    {
        this.label = label;
    }
}
