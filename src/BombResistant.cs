using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.VFX;

/// <summary>
/// ボム中に、アタッチされたゲームオブジェクトを非表示にする（弾消し対象外とする）ためのコンポーネント
/// </summary>
public class BombResistant : MonoBehaviour
{
    // 制御対象のコンポーネントを保持するためのリスト
    private List<Renderer> _renderers;
    private List<Collider2D> _colliders;
    private List<VisualEffect> _visualEffects;

    private bool _isHiding = false;

    private void Awake()
    {
        // このオブジェクトと子オブジェクトから、必要なコンポーネントを取得
        _renderers = GetComponentsInChildren<Renderer>(true).ToList();
        _colliders = GetComponentsInChildren<Collider2D>(true).ToList();
        _visualEffects = GetComponentsInChildren<VisualEffect>(true).ToList();
    }

    private void OnEnable()
    {
        // ボムの開始・終了イベントに自身の処理を登録
        PlayerBombManager.OnBombStart += Hide;
        PlayerBombManager.OnBombEnd += Show;
    }

    private void OnDisable()
    {
        PlayerBombManager.OnBombStart -= Hide;
        PlayerBombManager.OnBombEnd -= Show;
        // An object put away (for example back into a pool) while hidden would miss the end event
        // and come back invisible, so its parts are shown again here.
        if (_isHiding)
        {
            _isHiding = false;
            _renderers.ForEach(r => { if (r != null) r.enabled = true; });
            _colliders.ForEach(c => { if (c != null) c.enabled = true; });
            _visualEffects.ForEach(vfx => { if (vfx != null) vfx.enabled = true; });
        }
    }

    /// <summary>
    /// コンポーネントを非表示/無効化する
    /// </summary>
    private void Hide()
    {
        // The flag stops a repeated start event from running Hide twice. Inactive objects ignore
        // the event, so an object that is inactive when the bomb starts is never hidden.
        if (_isHiding || !gameObject.activeInHierarchy) return;
        _isHiding = true;
        _renderers.ForEach(r => { if (r != null) r.enabled = false; });
        _colliders.ForEach(c => { if (c != null) c.enabled = false; });
        _visualEffects.ForEach(vfx => { if (vfx != null) vfx.enabled = false; });
    }

    /// <summary>
    /// コンポーネントを再表示/有効化する
    /// </summary>
    private void Show()
    {
        // If the object becomes inactive while hidden, OnDisable unsubscribes it and shows the parts
        // again itself.
        if (!_isHiding || !gameObject.activeInHierarchy) return;
        _isHiding = false;
        _renderers.ForEach(r => { if (r != null) r.enabled = true; });
        _colliders.ForEach(c => { if (c != null) c.enabled = true; });
        _visualEffects.ForEach(vfx => { if (vfx != null) vfx.enabled = true; });
    }
}
