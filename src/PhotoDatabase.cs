/*
 * Asset listing gallery sprites together with the size each is shown at when enlarged.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ギャラリーモードで表示する写真の画像を保持するデータベース。
/// 複数の写真データを一覧化し、拡大表示時のサイズなども管理する。
/// </summary>
[CreateAssetMenu(fileName = "PhotoDatabase", menuName = "Database/Photo Database")]
public class PhotoDatabase : ScriptableObject
{
    /// <summary>
    /// Each entry pairs one sprite with its enlarged display size.
    /// </summary>
    public List<PhotoData> items = new List<PhotoData>();

    [System.Serializable]
    public class PhotoData
    {
        [Tooltip("ギャラリーに表示する画像")] 
        public Sprite image;
        
        /// <summary>
        /// The description says (0,0) means the size is worked out automatically instead of taken
        /// from here.
        /// </summary>
        [Tooltip("拡大表示時のサイズ (X, Y)。(0,0)の場合は自動計算されます。")] 
        public Vector2 displaySize;
    }
}
