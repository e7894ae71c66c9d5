/*
 * Looks up the player and its main components, preferring PlayerRoot.Instance and falling back to
 * GameManager's legacy player lookup. Each component getter goes through GetGameObject and returns
 * null when no player or component is found, so callers must null-check the result.
 */
using UnityEngine;

/// <summary>
/// プレイヤー参照の既存互換アクセサ。
/// 新規コードは PlayerRoot.Instance から参照すること。
/// </summary>
public static class PlayerAccess
{
  public static PlayerRoot GetRoot()
  {
    return PlayerRoot.Instance;
  }

  public static GameObject GetGameObject()
  {
    if (PlayerRoot.Instance != null)
      return PlayerRoot.Instance.PlayerGameObject;
    // Consulted only when PlayerRoot.Instance is null.
    if (GameManager.Instance != null)
    {
      GameObject legacy = GameManager.Instance.GetPlayerLegacy();
      if (legacy != null) return legacy;
    }
    return null;
  }

  public static PlayerHealth GetHealth()
  {
    GameObject player = GetGameObject();
    if (player != null)
    {
      PlayerHealth health = player.GetComponent<PlayerHealth>();
      if (health != null) return health;
    }

    return null;
  }

  public static PlayerMovement GetMovement()
  {
    GameObject player = GetGameObject();
    if (player != null)
    {
      PlayerMovement movement = player.GetComponent<PlayerMovement>();
      if (movement != null) return movement;
    }

    return null;
  }

  public static PlayerShotManager GetShotManager()
  {
    GameObject player = GetGameObject();
    if (player != null)
    {
      PlayerShotManager shotManager = player.GetComponent<PlayerShotManager>();
      if (shotManager != null) return shotManager;
    }

    return null;
  }

  public static PlayerBombManager GetBombManager()
  {
    GameObject player = GetGameObject();
    if (player != null)
    {
      PlayerBombManager bombManager = player.GetComponent<PlayerBombManager>();
      if (bombManager != null) return bombManager;
    }

    return null;
  }

  public static PlayerRuntimeState GetRuntimeState()
  {
    // Unlike the component getters, the runtime state comes only from PlayerRoot, with no legacy
    // fallback, so it is null whenever PlayerRoot.Instance is.
    return PlayerRoot.Instance != null ? PlayerRoot.Instance.RuntimeState : null;
  }
}
