/*
 * Drives the soul-burst gauge and the row of bomb icons from values passed in by callers. Bind
 * runs first to store the prefab, parent, icon count, slider, lamp, fill object and threshold.
 * BuildBombIcons then instantiates the icons, and InitializeGaugeVisual stops the rainbow
 * animator. After that, UpdateBombIcon toggles icons by count, while AddGaugeValue,
 * ApplyGaugeMaxVisual and ResetGaugeVisual move the slider, lamp and fill animator between the
 * normal and maximum looks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 魂バーストゲージとボムアイコン群の UI 更新のみを受け持つ View。
/// Model（カウント値）→ View（アイコン・スライダー）の一方向更新に徹する。
/// </summary>
[DisallowMultipleComponent]
public class BombKonburstView : MonoBehaviour
{
    private const float k_konburstGaugeMinValue = 0f;
    private const float k_konburstGaugeMaxValue = 1f;

    /// <summary>
    /// Exposes the threshold passed to Bind; it stays 0 until Bind runs.
    /// </summary>
    public float KonburstMaxThreshold => konburstMaxThreshold;

    // ボムアイコン
    private GameObject bombIconPrefab;
    private GameObject bombIconRootObj;
    /// <summary>
    /// Holds the icons created by BuildBombIcons in creation order; UpdateBombIcon keeps the lowest
    /// indices lit.
    /// </summary>
    private readonly List<GameObject> bombIconList = new List<GameObject>();
    private int bombIconMaxCount;

    // 魂バーストゲージ UI
    private Slider konburstSlider;
    private GameObject konburstLamp;
    private Animator gaugeFillAnimator;
    private Image gaugeFillImage;
    private Sprite gaugeDefaultSprite;
    private float konburstMaxThreshold;

    /// <summary>
    /// 各種参照と定数を受け取り、View の状態を初期化する。
    /// </summary>
    public void Bind(
        GameObject           iconPrefab,
        GameObject           iconRoot,
        int                  maxIconCount,
        Slider               gaugeSlider,
        GameObject           gaugeLamp,
        GameObject           gaugeFillObject,
        Sprite               defaultGaugeSprite,
        float                gaugeMaxThreshold)
    {
        bombIconPrefab      = iconPrefab;
        bombIconRootObj     = iconRoot;
        bombIconMaxCount    = maxIconCount;
        konburstSlider      = gaugeSlider;
        konburstLamp        = gaugeLamp;
        gaugeDefaultSprite  = defaultGaugeSprite;
        konburstMaxThreshold = gaugeMaxThreshold;

        // A missing fill object clears both cached components, so a later Bind without one drops
        // references from an earlier Bind, and the animator and sprite steps elsewhere do nothing.
        if (gaugeFillObject != null)
        {
            gaugeFillAnimator = gaugeFillObject.GetComponent<Animator>();
            gaugeFillImage    = gaugeFillObject.GetComponent<Image>();
        }
        else
        {
            gaugeFillAnimator = null;
            gaugeFillImage    = null;
        }
    }

    /// <summary>
    /// ボムアイコンの全生成。Bind 済みの prefab / 親 / 個数を使用する。
    /// </summary>
    public void BuildBombIcons()
    {
        // The list is emptied before the guard, so with no prefab, no root, or a count of zero or
        // less, the view ends with no icons to toggle.
        bombIconList.Clear();
        if (bombIconPrefab == null || bombIconRootObj == null || bombIconMaxCount <= 0) return;

        for (int i = 0; i < bombIconMaxCount; i++)
        {
            var go = Instantiate(bombIconPrefab);
            var rt = go.GetComponent<RectTransform>();
            // SetParent keeps the world transform by default, so scale and anchored position are
            // reset afterwards to place each icon at the root's origin at unit scale.
            rt.SetParent(bombIconRootObj.transform);
            rt.localScale        = Vector3.one;
            rt.anchoredPosition3D = Vector3.zero;
            bombIconList.Add(go);
        }
    }

    /// <summary>初期表示ではレインボーアニメが動かないように停止する。</summary>
    public void InitializeGaugeVisual()
    {
        SetRainbowAnimatorEnabled(false);
    }

    /// <summary>ボムの残数に応じてアクティブなアイコンを入切する。</summary>
    public void UpdateBombIcon(int bombNum)
    {
        if(bombNum < 0) Debug.LogError("bombNumにマイナスの値が入っています！");
        // All icons are switched on, then every index from the end down to bombNum is switched
        // off. With 5 icons and bombNum 2, indices 4, 3 and 2 go off, and 0 and 1 stay on. A
        // bombNum above the icon count leaves all of them on, and a negative one leaves all off
        // after the error is logged.
        for(int i = 0; i < bombIconList.Count; i++) bombIconList[i].SetActive(true);
        for(int i = bombIconList.Count - 1; i > bombNum - 1; i--) bombIconList[i].SetActive(false);
    }

    /// <summary>現在のゲージ値（0〜1）を返す。スライダー未バインド時は 0。</summary>
    public float GetGaugeValue()
    {
        return konburstSlider != null ? konburstSlider.value : k_konburstGaugeMinValue;
    }

    /// <summary>ゲージが MAX 状態かどうか（ランプ ON で判定し、スライダー値でもフォールバック）。</summary>
    public bool IsKonburstGaugeMax()
    {
        // An active lamp counts as maximum even if the slider is below the threshold; without an
        // active lamp, the slider value alone decides.
        if (konburstLamp != null && konburstLamp.activeSelf) return true;
        return konburstSlider != null && konburstSlider.value >= konburstMaxThreshold;
    }

    /// <summary>ゲージ値を増加させる。しきい値に達したら MAX 状態にする。</summary>
    public void AddGaugeValue(float increase)
    {
        if (konburstSlider == null) return;

        // Slider clamps the new value to its own range. With value 0.9, increase 0.2, a slider
        // maximum of 1 and threshold 1, the value stops at 1 and the maximum look is applied.
        konburstSlider.value += increase;
        if (konburstSlider.value >= konburstMaxThreshold)
            ApplyGaugeMaxVisual();
    }

    /// <summary>ゲージを 0 にリセットして MAX 見た目を解除する。</summary>
    public void ResetGaugeVisual()
    {
        if (konburstSlider != null)
            konburstSlider.value = k_konburstGaugeMinValue;

        SetRainbowAnimatorEnabled(false);
        if (gaugeFillImage != null && gaugeDefaultSprite != null)
            gaugeFillImage.sprite = gaugeDefaultSprite;
        SetLampActive(false);
    }

    /// <summary>ゲージが MAX のときの見た目を適用する。</summary>
    public void ApplyGaugeMaxVisual()
    {
        // The slider is set to 1 regardless of konburstMaxThreshold, so a threshold below 1 still
        // shows a full bar.
        if (konburstSlider != null)
            konburstSlider.value = k_konburstGaugeMaxValue;

        SetRainbowAnimatorEnabled(true);
        SetLampActive(true);
    }

    /// <summary>ゲージ横のランプ（見た目エフェクト）の ON/OFF を切り替える。</summary>
    public void SetLampActive(bool active)
    {
        // Returning early when the state already matches avoids redundant SetActive calls on the
        // lamp.
        if (konburstLamp == null || konburstLamp.activeSelf == active) return;
        konburstLamp.SetActive(active);
    }

    private void SetRainbowAnimatorEnabled(bool enabled)
    {
        if (gaugeFillAnimator != null) gaugeFillAnimator.enabled = enabled;
    }
}
