/*
 * Holds designer-tuned values for the Wadatsumi charge shots as an asset, which
 * WadatsumiShotStrategy passes to each bullet's Initialize.
 */
using UnityEngine;
using NaughtyAttributes;

/// <summary>
/// 和霍ミ (Wadatsumi) の魂バート用設定
/// </summary>
[CreateAssetMenu(fileName = "ConvertWadatsumiSettings", menuName = "Chihime/Shot Settings/Convert Wadatsumi Settings", order = 1)]
public class ConvertWadatsumiSettings : ScriptableObject
{
	[ShowAssetPreview(64, 64)]
	[CustomLabel("半チャージ弾の防御時に発生するエフェクト")]
	public GameObject halfChargeDefenseEffectPrefab;

	private void OnValidate()
	{
	}

	[Header("半チャージ弾")]
	[CustomLabel("泡弾が画面に残る時間（秒）")]
	public float halfChargeLifeTime = 1f;

	/// <summary>
	/// The five full-charge bullets are spread evenly over fullChargeTotalAngle. A value of 90
	/// gives steps of 22.5°, from −45° to +45°.
	/// </summary>
	[Header("フルチャージ弾：基本")]
	[CustomLabel("5-way弾の拡散角度")]
	public float fullChargeTotalAngle = 90f;

	[CustomLabel("弾速")]
	public float fullChargeBulletSpeed = 10f;

	[CustomLabel("壁での跳ね返り回数")]
	public int fullChargeMaxBounces = 1;

	[CustomLabel("弾が消えるまでの時間（秒）")]
	public float fullChargeLifeTime = 3f;

	[CustomLabel("弾のスケール")]
	public float fullChargeScale = 1f;

	[Header("フルチャージ弾：レベルアップ")]
	[CustomLabel("弾の色")]
	public Color fullChargeColor = Color.red;
}
