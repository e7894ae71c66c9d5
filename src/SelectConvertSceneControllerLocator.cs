/*
 * Scans the MonoBehaviours found by FindObjectsOfType and returns the first one that implements
 * ISelectConvertSceneController, or null when none is found.
 */
using UnityEngine;

/// <summary>
/// 有効なコンバートショット選択画面のコントローラ（ISelectConvertSceneController）を探す。
/// </summary>
public static class SelectConvertSceneControllerLocator
{
    /// <summary>有効なコントローラ。選択画面が非表示なら null</summary>
    public static ISelectConvertSceneController FindActive()
    {
        foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (behaviour is ISelectConvertSceneController controller)
            {
                return controller;
            }
        }

        return null;
    }
}
