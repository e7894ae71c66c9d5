/*
 * Sets the build variant; InspectorName gives each option's label in the Unity Inspector.
 */
using UnityEngine;

/// <summary>
/// ビルドバリアント種別。
/// </summary>
public enum BuildVariantType
{
    [InspectorName("製品版")]
    Product,
    [InspectorName("体験版")]
    Trial,
    [InspectorName("審査用")]
    Review
}
