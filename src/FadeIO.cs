using UnityEngine;

/// <summary>
/// 画面のフェードイン・フェードアウト（シーン上の参照先）。
/// </summary>
public class FadeIO : MonoBehaviour
{
}
