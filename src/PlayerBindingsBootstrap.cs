/*
 * Pushes one PlayerSceneBindings reference into the movement, health, shot and bomb components on
 * the same GameObject. DefaultExecutionOrder(-45) makes its Awake run before scripts with a higher
 * order value, so those components receive the bindings early. Any of the four that is absent is
 * skipped.
 */
using UnityEngine;

/// <summary>
/// プレイ中の親プレハブに付与し、正本設定・Runtime・Facade を強制注入する。
/// BootstrapAPL 未経由の直起動や、子コンポーネント間の相互参照を防ぐ。
/// </summary>
[DefaultExecutionOrder(-45)]
[DisallowMultipleComponent]
public class PlayerBindingsBootstrap : MonoBehaviour
{
  [SerializeField, Tooltip("Awake 時に Facade へ参照を注入するか")]
  private bool applyOnAwake = true;

  [SerializeField, Tooltip("シーン外参照（未設定時は同一 GameObject から取得）")]
  private PlayerSceneBindings sceneBindings;

  /// <summary>Apply が完了しているか。</summary>
  public bool HasApplied => hasApplied;
  private bool hasApplied;

  private void Awake()
  {
    if (!applyOnAwake) return;
    Apply();
  }

  /// <summary>参照を注入する。再実行安全。</summary>
  public void Apply()
  {
    CacheSceneBindingsIfNeeded();

    // Without bindings, nothing is injected and HasApplied stays false. A later Apply call looks
    // for the bindings component again.
    if (sceneBindings == null) return;

    PlayerMovement movement = GetComponent<PlayerMovement>();
    if (movement != null) movement.ApplySceneBindings(sceneBindings);

    PlayerHealth health = GetComponent<PlayerHealth>();
    if (health != null) health.ApplySceneBindings(sceneBindings);

    PlayerShotManager shotManager = GetComponent<PlayerShotManager>();
    if (shotManager != null) shotManager.ApplySceneBindings(sceneBindings);

    PlayerBombManager bombManager = GetComponent<PlayerBombManager>();
    if (bombManager != null) bombManager.ApplySceneBindings(sceneBindings);

    hasApplied = true;
  }

  private void CacheSceneBindingsIfNeeded()
  {
    if (sceneBindings != null) return;

    sceneBindings = GetComponent<PlayerSceneBindings>();
  }
}
