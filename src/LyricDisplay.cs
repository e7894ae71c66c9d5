/*
 * Shows lyric text on one TextMeshProUGUI component, searched for on this object and its children
 * when none is assigned; the lyric mixer calls ChangeLyric from its animation callbacks.
 */
using UnityEngine;
using TMPro; // TextMeshProを使用するために必要

/// <summary>
/// 登録されたテキストを受け取り、設定されたTextMeshProコンポーネントに実際に表示する処理を担うスクリプト。
/// </summary>
public class LyricDisplay : MonoBehaviour
{
    [Tooltip("歌詞を表示するTextMeshProUGUIコンポーネント")]
    [SerializeField] private TextMeshProUGUI lyricTextComponent;

    private void Awake()
    {
        // もしInspectorでコンポーネントが設定されていなければ、自分の子オブジェクトからTextMeshProを探して自動で設定する
        if (lyricTextComponent == null)
        {
            // このGameObjectの子要素からTextMeshProUGUIコンポーネントを探す
            lyricTextComponent = GetComponentInChildren<TextMeshProUGUI>();
        }
    }

    /// <summary>
    /// 表示する歌詞を新しいテキストに変更する。
    /// テキスト内の "\n" は自動で改行文字に変換される。
    /// </summary>
    public void ChangeLyric(string newLyric)
    {
        if (lyricTextComponent != null)
        {
            // Backslash-n typed as two characters becomes a line break and null becomes empty; the
            // text is assigned only when it differs, so repeated calls with the same lyric leave
            // the component untouched.
            string processedLyric = string.IsNullOrEmpty(newLyric) ? "" : newLyric.Replace("\\n", "\n");
            
            if (lyricTextComponent.text != processedLyric)
            {
                lyricTextComponent.text = processedLyric;
            }
        }
    }
}
