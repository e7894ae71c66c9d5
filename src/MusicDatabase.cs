/*
 * Asset listing the songs for music mode, each with a display name, a sound ID and an optional
 * full-length clip.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ミュージックモードで表示する楽曲の画像や名前を保持するデータベース
/// </summary>
[CreateAssetMenu(fileName = "MusicDatabase", menuName = "Database/Music Database")]
public class MusicDatabase : ScriptableObject
{
    /// <summary>
    /// Entries appear in music mode in list order.
    /// </summary>
    public List<MusicData> items = new List<MusicData>();

    [System.Serializable]
    public class MusicData
    {
        [Tooltip("曲名")]
        public string musicName;
        
        /// <summary>
        /// Selects the sound through the MusicList enum rather than a raw index.
        /// </summary>
        [Tooltip("SoundManagerのMusicListに対応するID")]
        public MusicList musicId;
        
        /// <summary>
        /// May be left empty; the description says the SoundManager clip is used then.
        /// </summary>
        [Tooltip("MusicModeで再生するフルバージョン（設定がない場合はSoundManagerのクリップを使用）")]
        public AudioClip fullVersionClip;
    }
}
