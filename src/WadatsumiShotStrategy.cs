/*
 * Fires the Wadatsumi charge shot within a single call, with no coroutine. A full charge spawns a
 * five-bullet fan from the player's position, and a half charge spawns one bullet that also
 * receives the player's transform. Both read the convert shot power from PlayerShotManager and
 * pass it, with the settings asset, to the bullet's Initialize.
 */
using UnityEngine;

public class WadatsumiShotStrategy : IConvertShotStrategy
{
	private readonly GameObject _fullChargePrefab;
	private readonly GameObject _halfChargePrefab;
	private readonly ConvertWadatsumiSettings _settings;

	public WadatsumiShotStrategy(GameObject fullChargePrefab, GameObject halfChargePrefab, ConvertWadatsumiSettings settings)
	{
		if (settings == null)
		{
			Debug.LogError("WadatsumiShotStrategyの初期化に失敗: ConvertWadatsumiSettingsがnullです。PlayerShotManagerのインスペクターで設定を確認してください。");
		}
		this._fullChargePrefab = fullChargePrefab;
		this._halfChargePrefab = halfChargePrefab;
		this._settings = settings;
	}

	public void Execute(PlayerShotManager shotManager, bool isFullPower, bool flipY, bool isFocusShot = false, Vector3 focusFireDir = default(Vector3))
	{
		if (isFullPower)
		{
			GenerateWadatsumiFullCharge(shotManager, flipY, shotManager.GetConvertShotPower());
			return;
		}
		GenerateWadatsumiHalfCharge(shotManager, shotManager.GetConvertShotPower());
	}

	private void GenerateWadatsumiFullCharge(PlayerShotManager shotManager, bool flipY, float power)
	{
		SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_CONVERT_SHOT, 79);

		// 5-way拡散角度の計算
		float startAngle = -_settings.fullChargeTotalAngle / 2f;
		// Five bullets need four gaps, so a 90° total gives 90 / 4 = 22.5° steps and angles of
		// −45, −22.5, 0, 22.5 and 45.
		float angleStep = _settings.fullChargeTotalAngle / (5 - 1); // 5-wayなので4等分

		// During GameMain the fan centres on the negated transform.up and otherwise on
		// transform.up. It therefore follows the player's rotation, not the world axes.
		Vector3 baseDir = (shotManager.GameStatus == (int)GameManager.GameState.GameMain) ? -shotManager.transform.up : shotManager.transform.up;

		for (int i = 0; i < 5; i++)
		{
			float currentAngle = startAngle + i * angleStep;
			Vector3 shootDir = Quaternion.Euler(0f, 0f, currentAngle) * baseDir;
			// All five bullets start at the player's position, not at a fire point, and spawn
			// without rotation; their heading comes from shootDir.
			GameObject go = PlayerBulletPoolHelper.Spawn(_fullChargePrefab, shotManager.transform.position, Quaternion.identity);
			ConvertWadatsumiBullet_Full full = go.GetComponent<ConvertWadatsumiBullet_Full>();
			if (full != null)
			{
				full.Initialize(shootDir, _settings, power);
			}
		}
	}

	private void GenerateWadatsumiHalfCharge(PlayerShotManager shotManager, float power)
	{
		SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_CONVERT_SHOT, 87);
		GameObject go = PlayerBulletPoolHelper.Spawn(_halfChargePrefab, shotManager.transform.position, Quaternion.identity);
		ConvertWadatsumiBullet_Half half = go.GetComponent<ConvertWadatsumiBullet_Half>();
		if (half != null)
		{
			half.Initialize(_settings, shotManager.transform, power);
		}
	}
}
