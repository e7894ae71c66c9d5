/*
 * Drives the player's shot visuals: the shot-power level icons, a level-up effect with sound, a
 * scaled and tinted field sprite with its collider, and two gauge sliders. Bind must run first; it
 * stores the prefabs and objects and looks up the SpriteRenderer, CircleCollider2D and Slider
 * components, leaving any that are missing null. Most later methods check those references and do
 * nothing when they are null. The field visuals are DOTween animations on the field's transform
 * and renderer. KillKonFieldTweens stops them, and ApplyKonFieldDisabledVisual chains killing,
 * hiding, collider disabling and slider resets.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Player の射撃系 UI・雛形・SE（プレイヤー配下専用）。演出から戻る先を Player に統一する。
/// </summary>
[DisallowMultipleComponent]
public class PlayerShotView : MonoBehaviour
{
    /// <summary>
    /// This is both the number of icons built and the highest shot level that UpdateShotPowerIcon
    /// accepts.
    /// </summary>
    private const int ShotPowerIconCount = 3;

    /// <summary>
    /// All three tints have alpha 128, about 0.5 opacity, but several callers overwrite the alpha
    /// with 0 to hide the field.
    /// </summary>
    private static readonly Color32 FieldColorNormal = new Color32(0, 0, 0, 128);
    private static readonly Color32 FieldColorHalf = new Color32(142, 142, 0, 128);
    private static readonly Color32 FieldColorMax = new Color32(132, 0, 142, 128);

    private const float KonFieldDefaultScale = 3f;
    private const float KonFieldChargeScale = 6f;
    private const float KonFieldScaleTweenDuration = 0.5f;

    /// <summary>
    /// BuildShotPowerIcons fills this list, and UpdateShotPowerIcon toggles its entries by index,
    /// so no icons show until they have been built.
    /// </summary>
    private readonly List<GameObject> shotPowerIconList = new List<GameObject>();

    #region -- 参照（PlayerShot から Bind） --

    private GameObject shotPowerLevelIconPrefab;
    private GameObject shotPowerIconRootObj;
    private GameObject normalShotLevelUpEffectPrefab;
    private Transform effectParent;

    private GameObject fieldObject;
    private SpriteRenderer fieldSpriteRenderer;
    private CircleCollider2D fieldCollider;

    private Slider slider1;
    private Slider slider2;

    #endregion

    #region -- フィールド・スライダー共有設定 --

    /// <summary>
    /// This is the duration of every DOColor tween on the field renderer; it comes from Bind.
    /// </summary>
    private float colorFadeDuration;

    #endregion

    /// <summary>
    /// Components are looked up only here, so a null object gives null components instead of an
    /// exception.
    /// </summary>
    public void Bind(
        GameObject shotIconPrefab,
        GameObject shotIconRoot,
        GameObject levelUpEffectPrefab,
        Transform ownerTransform,
        GameObject konFieldObject,
        GameObject gaugeSlider1,
        GameObject gaugeSlider2,
        float konFieldColorFadeDuration)
    {
        shotPowerLevelIconPrefab = shotIconPrefab;
        shotPowerIconRootObj = shotIconRoot;
        normalShotLevelUpEffectPrefab = levelUpEffectPrefab;
        effectParent = ownerTransform;

        fieldObject = konFieldObject;
        fieldSpriteRenderer = fieldObject != null ? fieldObject.GetComponent<SpriteRenderer>() : null;
        fieldCollider = fieldObject != null ? fieldObject.GetComponent<CircleCollider2D>() : null;

        slider1 = gaugeSlider1 != null ? gaugeSlider1.GetComponent<Slider>() : null;
        slider2 = gaugeSlider2 != null ? gaugeSlider2.GetComponent<Slider>() : null;

        colorFadeDuration = konFieldColorFadeDuration;
    }

    #region -- ショットパワー UI --

    public void BuildShotPowerIcons()
    {
        // The list is cleared before the prefab check, so a missing prefab or root leaves it empty
        // and later level updates toggle nothing.
        shotPowerIconList.Clear();
        if (shotPowerLevelIconPrefab == null || shotPowerIconRootObj == null)
        {
            return;
        }

        for (int i = 0; i < ShotPowerIconCount; i++)
        {
            GameObject instance = Instantiate(shotPowerLevelIconPrefab);
            RectTransform rt = instance.GetComponent<RectTransform>();
            rt.SetParent(shotPowerIconRootObj.transform);
            // After reparenting, unit scale and a zero anchored position are set, so each icon
            // starts at the root's origin.
            rt.localScale = Vector3.one;
            rt.anchoredPosition3D = Vector3.zero;
            shotPowerIconList.Add(instance);
        }
    }

    public void UpdateShotPowerIcon(int normalShotLevel)
    {
        int level = normalShotLevel;
        // An out-of-range level, such as 0 or 4, is logged and replaced with DEFAULT_SHOT_LV.
        if (level < 1 || level > ShotPowerIconCount)
        {
            Debug.LogWarning(
                $"normalShotLevel が範囲外です（{normalShotLevel}）。" +
                $"デフォルト（{PlayerInfoManager.DEFAULT_SHOT_LV}）で表示します。");
            level = PlayerInfoManager.DEFAULT_SHOT_LV;
        }

        // All icons are shown first, then each icon at an index of level or above is hidden; with
        // level 2 and three icons, index 2 is hidden while 0 and 1 stay visible.
        for (int i = 0; i < shotPowerIconList.Count; i++)
        {
            shotPowerIconList[i].SetActive(true);
        }

        for (int i = shotPowerIconList.Count - 1; i > level - 1; i--)
        {
            shotPowerIconList[i].SetActive(false);
        }
    }

    public void PlayNormalShotLevelUpEffect()
    {
        if (normalShotLevelUpEffectPrefab != null && effectParent != null)
        {
            // The effect spawns at the owner's position as its child.
            Instantiate(normalShotLevelUpEffectPrefab, effectParent.position, Quaternion.identity, effectParent);
        }

        // The sound plays even when the effect prefab or parent is missing.
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_SYSTEM, 114);
        }
    }

    #endregion

    #region -- 魔法フィールド（空間フィルター UI） --

    public void ResetKonFieldAndSlidersVisual()
    {
        // Reset: alpha stays 0 while the scale eases back to 3 over 0.5 s, the tint snaps to a
        // transparent normal color, and both sliders go to 0 and are hidden.
        PlayKonFieldAlphaAnimation(0f, 0f, KonFieldScaleTweenDuration);

        if (fieldObject != null)
        {
            fieldObject.transform.DOScale(new Vector3(KonFieldDefaultScale, KonFieldDefaultScale, KonFieldDefaultScale), KonFieldScaleTweenDuration);
        }

        if (fieldSpriteRenderer != null)
        {
            Color col = FieldColorNormal;
            col.a = 0f;
            fieldSpriteRenderer.color = col;
        }

        ResetSlider2Visual();
        ResetSlider1Visual();
    }

    public void BeginKonFieldChargeVisual()
    {
        // Charge start: alpha rises from 0 to 0.5 over 0.5 s while the scale grows to 6, and the
        // RGB is reset to the normal tint.
        PlayKonFieldAlphaAnimation(0f, 0.5f, 0.5f);

        if (fieldObject != null)
        {
            fieldObject.transform.DOScale(new Vector3(KonFieldChargeScale, KonFieldChargeScale, KonFieldChargeScale), KonFieldScaleTweenDuration);
        }

        if (fieldSpriteRenderer != null)
        {
            Color col = FieldColorNormal;
            col.a = 0f;
            fieldSpriteRenderer.color = col;
        }
    }

    public void EndKonFieldChargeVisual()
    {
        // Charge end: alpha falls from 0.5 to 0 while the scale returns to 3 and the color fades
        // to a transparent normal tint over colorFadeDuration.
        PlayKonFieldAlphaAnimation(0.5f, 0f, 0.5f);

        if (fieldObject != null)
        {
            fieldObject.transform.DOScale(new Vector3(KonFieldDefaultScale, KonFieldDefaultScale, KonFieldDefaultScale), KonFieldScaleTweenDuration);
        }

        if (fieldSpriteRenderer != null)
        {
            Color col = FieldColorNormal;
            col.a = 0f;
            fieldSpriteRenderer.DOColor(col, colorFadeDuration);
        }
    }

    /// <summary>
    /// The Half and Max tints carry alpha 128, so tweening to them also raises opacity to about
    /// 0.5.
    /// </summary>
    public void TweenKonFieldColorToHalf()
    {
        if (fieldSpriteRenderer != null)
        {
            fieldSpriteRenderer.DOColor(FieldColorHalf, colorFadeDuration);
        }
    }

    public void TweenKonFieldColorToMax()
    {
        if (fieldSpriteRenderer != null)
        {
            fieldSpriteRenderer.DOColor(FieldColorMax, colorFadeDuration);
        }
    }

    public void PlayKonFieldAlphaAnimation(float start, float goal, float time)
    {
        if (fieldSpriteRenderer == null)
        {
            return;
        }

        // The renderer is re-enabled and its alpha is set to start before tweening, so the fade
        // begins visibly from that value.
        fieldSpriteRenderer.enabled = true;
        Color col = fieldSpriteRenderer.color;
        col.a = start;
        fieldSpriteRenderer.color = col;

        // The renderer is set as the tween target so that KillKonFieldTweens can find it through
        // DOTween.Kill.
        DOTween.ToAlpha(
            () => fieldSpriteRenderer.color,
            color => fieldSpriteRenderer.color = color,
            goal,
            time).SetTarget(fieldSpriteRenderer);
    }

    public void KillKonFieldTweens()
    {
        // Without a field object nothing is killed, not even the renderer's tweens.
        if (fieldObject == null)
        {
            return;
        }

        // DOScale tweens use the transform as their target, and DOColor and the alpha tween use the
        // renderer, so each is killed separately.
        DOTween.Kill(fieldObject);
        DOTween.Kill(fieldObject.transform);
        if (fieldSpriteRenderer != null)
        {
            DOTween.Kill(fieldSpriteRenderer);
        }
    }

    public void SetKonFieldHiddenImmediate()
    {
        if (fieldSpriteRenderer != null)
        {
            Color col = FieldColorNormal;
            col.a = 0f;
            fieldSpriteRenderer.color = col;
        }

        if (fieldObject != null)
        {
            // The scale is set directly rather than tweened, so the hidden state applies at once.
            fieldObject.transform.localScale = new Vector3(KonFieldDefaultScale, KonFieldDefaultScale, KonFieldDefaultScale);
        }
    }

    public void DisableKonFieldCollider()
    {
        if (fieldCollider != null)
        {
            fieldCollider.enabled = false;
        }
    }

    public void SetKonFieldObjectActive(bool active)
    {
        if (fieldObject != null)
        {
            fieldObject.SetActive(active);
        }
    }

    public void EnableKonFieldCollider()
    {
        if (fieldCollider != null)
        {
            fieldCollider.enabled = true;
        }
    }

    /// <summary>魔法消費済みのフィールド・スライダー（精霊スキル選択停止など）。</summary>
    public void ApplyKonFieldDisabledVisual()
    {
        // Tweens are killed first, so no running tween overwrites the hidden color and scale set
        // next.
        KillKonFieldTweens();
        SetKonFieldHiddenImmediate();
        DisableKonFieldCollider();
        ResetAllSlidersVisual();
    }

    #endregion

    #region -- スライダー --

    public float GetSlider1Value()
    {
        // A missing slider reads as 0.
        return slider1 != null ? slider1.value : 0f;
    }

    public float GetSlider2Value()
    {
        return slider2 != null ? slider2.value : 0f;
    }

    public void SetSlider1Value(float value)
    {
        if (slider1 != null)
        {
            slider1.value = value;
        }
    }

    public void SetSlider2Value(float value)
    {
        if (slider2 != null)
        {
            slider2.value = value;
        }
    }

    public void SetSlider1Active(bool active)
    {
        if (slider1 != null)
        {
            slider1.gameObject.SetActive(active);
        }
    }

    public void SetSlider2Active(bool active)
    {
        if (slider2 != null)
        {
            slider2.gameObject.SetActive(active);
        }
    }

    public void ResetSlider1Visual()
    {
        if (slider1 != null)
        {
            // The value is cleared before hiding, so a reshown slider starts empty.
            slider1.value = 0f;
            slider1.gameObject.SetActive(false);
        }
    }

    public void ResetSlider2Visual()
    {
        if (slider2 != null)
        {
            slider2.value = 0f;
            slider2.gameObject.SetActive(false);
        }
    }

    public void ResetAllSlidersVisual()
    {
        // Slider 2 is reset before slider 1, the same order used in ResetKonFieldAndSlidersVisual.
        ResetSlider2Visual();
        ResetSlider1Visual();
    }

    #endregion
}
