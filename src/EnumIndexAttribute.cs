using System;
using UnityEngine;

// 配列の各要素のインスペクター表示名を、添字に対応する enum の名前にする属性クラス
public class EnumIndexAttribute : PropertyAttribute
{
    public Type enumType; // 添字に対応する enum の型

    // コンストラクタ: 添字に対応する enum の型を受け取る
    public EnumIndexAttribute(Type enumType)
    {
        this.enumType = enumType;
    }
}
