/*
 * Runs the trial ending screen. Start reads the Submit action, makes sure a sound manager exists
 * and starts a sequence that fades in and opens the scroll before input is accepted. A Submit
 * press then closes the scroll, stops the BGM, resets player info and loads the Title scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class TrialEndingManager : MonoBehaviour
{
    [SerializeField]
    private FadeIO Fade;

    [SerializeField]
    private ScrollAnimation Scroll;

    [SerializeField]
    private GameObject soundManagerPrefab;

    private PlayerInput playerInput;
    private InputAction submitAction;
    /// <summary>
    /// Stays false until the opening sequence ends and is cleared on the first press, so only one
    /// press is handled.
    /// </summary>
    private bool canAcceptInput;

	void Start()
	{
        playerInput = GetComponent<PlayerInput>();
        submitAction = playerInput.actions["Submit"];
        submitAction.Enable();

        EnsureSoundManager();
        StartCoroutine(StartSequence());
    }

    void OnDestroy()
    {
        if (submitAction != null)
        {
            submitAction.Disable();
        }
    }

	void Update()
	{
        if (!canAcceptInput || submitAction == null)
		{
            return;
		}

        if (submitAction.WasPressedThisFrame())
		{
            canAcceptInput = false;
            SoundManager.Instance?.PlaySFX(2, 5);
            StartCoroutine(ReturnToTitleSequence());
		}
	}

    private IEnumerator StartSequence()
	{
        yield return StartCoroutine(Fade.StartFadeIn(1f));
        yield return StartCoroutine(Scroll.OpenScroll());
        canAcceptInput = true;
    }

    private IEnumerator ReturnToTitleSequence()
    {
        yield return StartCoroutine(Scroll.CloseScroll());
        StopBgm();
        PlayerInfoManager.ResetInfo();
        LoadingScene.Instance.LoadNextScene("Title");
    }

    private void EnsureSoundManager()
    {
        // The prefab is instantiated only when no instance exists. Without a prefab, only a
        // warning is logged, and only if no object named SoundManager is found.
        if (SoundManager.Instance != null)
        {
            return;
        }

        if (soundManagerPrefab != null)
        {
            Instantiate(soundManagerPrefab);
            return;
        }

        // シーン内、あるいは持ち込みによっては既に存在しているケース
        if (GameObject.Find("SoundManager") == null)
        {
            Debug.LogWarning("[TrialEndingManager] SoundManager が見つかりません");
        }
    }

    private void StopBgm()
    {
        if (SoundManager.Instance != null)
        {
            // BGMトラック番号 0 を停止
            SoundManager.Instance.Stop(0);
        }
    }
}
