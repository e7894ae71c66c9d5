/*
 * Clears the sprite on every UI Image, inactive ones included, whose sprite name is ScrollIUI_
 * followed by a number from 1 to 6, except the one that matches the current stage. For example,
 * stage index 0 keeps ScrollIUI_1 and stage index 5 keeps ScrollIUI_6.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 現在のステージで使わないステージ専用スプライトへの References を外す。
/// </summary>
public static class StageAtlasMemoryReleaser
{
    private const int FirstStageScrollUiIndex = 1;
    private const int LastStageScrollUiIndex = 6;

    /// <summary>
    /// 現在のステージ帯で読み込んでいるステージ専用背景だけを残し、
    /// それ以外の UI 配置済みスプライト参照を解放する。
    /// </summary>
    public static void ReleaseUnusedStageScrollSprites(int currentStageIndex)
    {
        // Indices outside 0 to 5 return at once and leave every sprite untouched.
        if (currentStageIndex < 0 || currentStageIndex >= LastStageScrollUiIndex)
        {
            return;
        }

        int keepScrollUiIndex = currentStageIndex + FirstStageScrollUiIndex;
        foreach (Image image in Object.FindObjectsOfType<Image>(true))
        {
            if (image == null || image.sprite == null)
            {
                continue;
            }

            if (ShouldReleaseScrollSprite(image.sprite.name, keepScrollUiIndex))
            {
                image.sprite = null;
            }
        }
    }

    private static bool ShouldReleaseScrollSprite(string spriteName, int keepScrollUiIndex)
    {
        if (string.IsNullOrEmpty(spriteName) || !spriteName.StartsWith("ScrollIUI_"))
        {
            return false;
        }

        // A suffix that is not a number, such as ScrollIUI_A or an empty suffix, fails to parse,
        // so that sprite is kept.
        if (!int.TryParse(spriteName.Substring("ScrollIUI_".Length), out int scrollUiIndex))
        {
            return false;
        }

        if (scrollUiIndex < FirstStageScrollUiIndex || scrollUiIndex > LastStageScrollUiIndex)
        {
            return false;
        }

        // Numbers outside 1 to 6 are also kept, so only the five other stage backgrounds are
        // released.
        return scrollUiIndex != keepScrollUiIndex;
    }
}
