/*
 * Keeps a static Instance and wraps SceneManager loading in two ways. PreloadScene starts an async
 * load held before activation and stores the operation, so GetLoadProgress and
 * ActivatePreloadedScene can act on it later. LoadNextScene loads and switches at once and does
 * not touch the stored operation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// シーンの事前読み込みと遷移を受け持つ。
/// <see cref="PreloadScene"/> で有効化を保留したまま読み込み、<see cref="ActivatePreloadedScene"/> で切り替える。
/// </summary>
public class LoadingScene : MonoBehaviour
{
    public static LoadingScene Instance { get; private set; }

    /// <summary>事前読み込み中のシーン（未開始時は null）</summary>
    private AsyncOperation preloadOperation;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// 指定シーンを有効化せずに読み込み始める。
    /// </summary>
    public void PreloadScene(string sceneName)
    {
        preloadOperation = SceneManager.LoadSceneAsync(sceneName);
        // While activation is held, progress stops at 0.9 until ActivatePreloadedScene sets the
        // flag back to true.
        preloadOperation.allowSceneActivation = false;
    }

    /// <summary>読み込み進捗（有効化を保留している間は最大 0.9）</summary>
    public float GetLoadProgress()
    {
        // Returns 0 before any preload has started.
        return preloadOperation != null ? preloadOperation.progress : 0f;
    }

    /// <summary>
    /// 事前読み込みしたシーンへ切り替える。
    /// </summary>
    public void ActivatePreloadedScene()
    {
        // Calling this before PreloadScene does nothing.
        if (preloadOperation != null)
        {
            preloadOperation.allowSceneActivation = true;
        }
    }

    /// <summary>
    /// 指定シーンを読み込んで切り替える。
    /// </summary>
    public void LoadNextScene(string sceneName)
    {
        SceneManager.LoadSceneAsync(sceneName);
    }
}
