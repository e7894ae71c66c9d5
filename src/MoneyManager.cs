/*
 * The soul total lives in the static PlayerInfoManager.g_KONNUM; this component owns only the
 * on-screen counter. AddMoney changes the stored total, and Update moves displayedMoney toward it
 * at countUpPerSecond until the two match. SetMoneyAndTarget moves both at once. Instance is set
 * in Awake and cleared only by the object it points to.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// 魂（お金）の所持数と表示（シーンごとのシングルトン）。所持数は PlayerInfoManager.g_KONNUM に持つ。
/// 表示は目標値に向かって数え上げる。
/// </summary>
public class MoneyManager : MonoBehaviour
{
    public static MoneyManager Instance { get; private set; }

    [SerializeField] private TextMeshProUGUI moneyText;

    [Header("拾ったときに得る魂の数")]
    [SerializeField] private int konNumGainedFromLarge = 500;
    [SerializeField] private int konNumGainedFromSmall = 100;
    [SerializeField] private int konNumGainedFromPowerup = 300;

    [Tooltip("表示が1秒間に数え上げる量")]
    [SerializeField] private float countUpPerSecond = 3000f;

    // 大きな所持数でも1の位まで表示できるよう double で数える
    private double displayedMoney;

    private void Awake()
    {
        Instance = this;
        // Starts from the carried-over total, so a new scene shows it at once instead of counting
        // up from zero.
        displayedMoney = PlayerInfoManager.g_KONNUM;
        UpdateText();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void Update()
    {
        // Only counts upward; if the stored total falls below the display other than through
        // SetMoneyAndTarget, the text keeps the higher number.
        if (displayedMoney < PlayerInfoManager.g_KONNUM)
        {
            // At 3000 per second and 60 fps, each frame adds 50 and is capped at the target, so a
            // gain of 500 takes about 10 frames.
            displayedMoney = System.Math.Min(displayedMoney + countUpPerSecond * Time.deltaTime, PlayerInfoManager.g_KONNUM);
            UpdateText();
        }
    }

    public int GetMoney()
    {
        return PlayerInfoManager.g_KONNUM;
    }

    /// <summary>魂を加える（表示は数え上げる）</summary>
    public void AddMoney(int value)
    {
        PlayerInfoManager.g_KONNUM += value;
    }

    /// <summary>所持数と表示を同じ値にすぐ揃える</summary>
    public void SetMoneyAndTarget(int value)
    {
        PlayerInfoManager.g_KONNUM = value;
        displayedMoney = value;
        UpdateText();
    }

    public int GetKonNumGainedFromLarge()
    {
        return konNumGainedFromLarge;
    }

    public int GetKonNumGainedFromSmall()
    {
        return konNumGainedFromSmall;
    }

    public int GetKonNumGainedFromPowerup()
    {
        return konNumGainedFromPowerup;
    }

    private void UpdateText()
    {
        if (moneyText != null)
        {
            // Truncated to a whole number for display.
            moneyText.text = ((long)displayedMoney).ToString();
        }
    }
}
