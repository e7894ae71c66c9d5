/*
 * Treats several speech-bubble UI elements as one unit: text and scale changes go to every
 * registered bubble, skipping any whose component is unset. AnimateIn and AnimateSwitch each build
 * a DOTween sequence targeting this component, so KillAllTweens can stop it through
 * DOTween.Kill(this). Both change the text in a sequence callback while the bubbles are at zero
 * scale. The Timeline mixer calls KillAllTweens before either animation, and calls
 * ChangeAinoteTexts directly when clips run out.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;

// --- 各吹き出しの情報を保持・管理するためのクラス ---
[System.Serializable]
public class AinoteBubble
{
    public Transform bubbleTransform;

    public TextMeshProUGUI textComponent;
}

/// <summary>
/// 複数の合いの手吹き出しをグループとして管理し、
/// テキストの変更やアニメーション処理を行う中核的なスクリプト。
/// </summary>
public class AinoteDisplayGroup : MonoBehaviour
{
    // --- インスペクターで設定する項目 ---
    
    [Tooltip("制御対象の合いの手吹き出しのリスト")]
    [SerializeField] private List<AinoteBubble> ainoteBubbles = new List<AinoteBubble>();

    /// <summary>
    /// このグループが管理する吹き出しのリストを外部に公開する
    /// </summary>
    public IEnumerable<AinoteBubble> GetAinoteBubbles()
    {
        return ainoteBubbles;
    }

    /// <summary>
    /// リストに登録されている全ての吹き出しのテキストを一度に書き換える。
    /// テキスト内の "\n" は自動で改行文字に変換される。
    /// </summary>
    public void ChangeAinoteTexts(string[] newTexts)
    {
        // Turns the two-character sequence backslash-n typed in the Inspector into a real line
        // break, and maps null to an empty string.
        string ProcessTextForNewline(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            return text.Replace("\\n", "\n");
        }

        string singleText = null;
        int nonEmptyCount = 0;

        // 空でないテキストの数を数え、1つだけなら、そのテキストを保持しておく
        if (newTexts != null)
        {
            foreach (var text in newTexts)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    nonEmptyCount++;
                    singleText = text;
                }
            }
        }

        // --- 空でないテキストが1つならば「ブロードキャスト」を使う ---
        if (nonEmptyCount == 1)
        {
            // テキストを全吹き出しに反映する
            foreach (var bubble in ainoteBubbles)
            {
                // Example: {"", "Hey", null, ""} holds one non-empty entry, so every bubble shows
                // "Hey" regardless of its index.
                if (bubble.textComponent != null) bubble.textComponent.text = ProcessTextForNewline(singleText);
            }
        }
        // --- 空でないテキストが 0 or >1 ならば「個別指定」の役割 ---
        else
        {
            // Example: with four bubbles and {"A", "B"}, bubbles 0 and 1 get A and B and bubbles 2
            // and 3 are blanked; a null array blanks all of them.
            for (int i = 0; i < ainoteBubbles.Count; i++)
            {
                // 割り当てるテキストのソースを決める
                string textToProcess = (newTexts != null && i < newTexts.Length) ? newTexts[i] : "";

                if (ainoteBubbles[i].textComponent != null) ainoteBubbles[i].textComponent.text = ProcessTextForNewline(textToProcess);
            }
        }
    }

    /// <summary>
    /// 全吹き出しの進行中のDOTweenを強制停止する。
    /// </summary>
    public void KillAllTweens()
    {
        // 出現・切り替えのシーケンス（ターゲットはこのグループ）も止める
        DOTween.Kill(this);
        foreach (var bubble in ainoteBubbles)
        {
            if (bubble.bubbleTransform != null)
            {
                bubble.bubbleTransform.DOKill();
            }
        }
    }

    /// <summary>
    /// 全吹き出しをセットで出現アニメーションさせる。
    /// </summary>
    public void AnimateIn(string[] newTexts, float duration, Ease ease)
    {
        Sequence seq = DOTween.Sequence().SetTarget(this);
        // Scale is zeroed at once, not inside the sequence, so the open tween always grows from a
        // hidden state.
        SetAllBubblesScale(0f);

        Tween openTween = DOTween.To(() => 0f, x => SetAllBubblesScale(x), 1f, duration).SetEase(ease);

        seq.AppendCallback(() => ChangeAinoteTexts(newTexts));
        seq.Append(openTween);
    }
    
    /// <summary>
    /// 全吹き出しをセットで切り替えアニメーションさせる。
    /// </summary>
    public void AnimateSwitch(string[] newTexts, float outDuration, float inDuration, Ease ease)
    {
        Sequence seq = DOTween.Sequence().SetTarget(this);

        // With 0.15 s out and 0.3 s in, the text changes at 0.15 s, when the close tween reaches
        // zero, and the whole switch ends at 0.45 s.
        Tween closeTween = DOTween.To(() => 1f, x => SetAllBubblesScale(x), 0f, outDuration);
        Tween openTween = DOTween.To(() => 0f, x => SetAllBubblesScale(x), 1f, inDuration).SetEase(ease);

        seq.Append(closeTween);
        seq.AppendCallback(() => ChangeAinoteTexts(newTexts));
        seq.Append(openTween);
    }
    
    /// <summary>
    /// 管理下の全吹き出しのスケールを設定する
    /// </summary>
    private void SetAllBubblesScale(float scale)
    {
        Vector3 newScale = Vector3.one * scale;
        foreach (var bubble in ainoteBubbles)
        {
            if (bubble.bubbleTransform != null)
            {
                bubble.bubbleTransform.localScale = newScale;
            }
        }
    }
}
