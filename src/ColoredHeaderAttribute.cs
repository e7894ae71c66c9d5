/*
 * Inspector attribute holding a header string and a color whose alpha is always 1, since it is
 * built from RGB only.
 */
using UnityEngine;

public class ColoredHeaderAttribute : PropertyAttribute
{
    public string header;
    public Color color;

    // アトリビュートのコンストラクタ
    public ColoredHeaderAttribute(string header, float r, float g, float b)
    {
        this.header = header;
        this.color = new Color(r, g, b); // RGB値からColorオブジェクトを生成
    }
}
