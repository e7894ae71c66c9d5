/*
 * Carries data for a property drawer to read; it has no drawing logic of its own.
 */
using UnityEngine;

// PropertyAttributeを継承して、インスペクターでの表示をカスタマイズする属性クラス
public class ColoredLabelAttribute : PropertyAttribute
{
    public string label; // 表示するラベルテキスト
    public Color color;  // 表示する色

    // コンストラクタ: RGB値を受け取る
    public ColoredLabelAttribute(string label, float r, float g, float b)
    {
        this.label = label;
        // Color(r, g, b) sets alpha to 1, so the label color is always opaque.
        this.color = new Color(r, g, b);
    }
}
