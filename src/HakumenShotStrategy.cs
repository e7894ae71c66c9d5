/*
 * Fires the Hakumen charge shot as a burst spread over several frames by a coroutine on the
 * PlayerShotManager. A full charge spawns 20 bullets at random angles inside a fan around a base
 * direction. When focused, the fan is 10°, the speed 20 and the duration 0.25 s; otherwise they
 * are 90°, 15 and 0.5 s. A half charge spawns 15 bullets over 60° in 0.4 s. Each shot re-reads
 * FirePoint1, so bullets leave from the player's current position.
 */
using System.Collections;
using UnityEngine;

public class HakumenShotStrategy : IConvertShotStrategy
{
private readonly GameObject _halfChargePrefab;
private readonly GameObject _fullChargePrefab;
private const int NormalBulletCount = 20;
private const float NormalFanAngle = 90f;
private const float NormalBulletSpeed = 15f;
private const float NormalDuration = 0.5f;
private const float FocusFanAngle = 10f;
private const float FocusBulletSpeed = 20f;
private const float FocusDuration = 0.25f;
private const int HalfBulletCount = 15;
private const float HalfFanAngle = 60f;
private const float HalfBulletSpeed = 12f;
private const float HalfDuration = 0.4f;

public float GetNormalFanAngle() { return NormalFanAngle; }
public float GetFocusFanAngle() { return FocusFanAngle; }
public float GetHalfFanAngle() { return HalfFanAngle; }

	public HakumenShotStrategy(GameObject fullChargePrefab, GameObject halfChargePrefab)
	{
		this._fullChargePrefab = fullChargePrefab;
		this._halfChargePrefab = halfChargePrefab;
	}

	public void Execute(PlayerShotManager shotManager, bool isFullPower, bool flipY, bool isFocusShot = false, Vector3 focusFireDir = default(Vector3))
	{
		if (isFullPower)
		{
			// 集中撃ち時は受け取った方向を使用、それ以外は従来ロジック
			Vector3 fireDir;
			// A focused full charge uses the caller's direction as given; a zero vector is
			// replaced inside the coroutine.
			if (isFocusShot)
			{
				fireDir = focusFireDir;
			}
			else
			{
				// 基準方向の決定（魂バーストの瞬間の移動方向、停止中なら上下方向）
				PlayerMovement playerMove = shotManager.GetComponent<PlayerMovement>();
				if (playerMove != null && playerMove.IsMoving())
				{
					fireDir = playerMove.GetMoveVector().normalized;
				}
				else
				{
					// A stationary player fires down during GameMain and up in any other state.
					fireDir = (shotManager.GameStatus == (int)GameManager.GameState.GameMain) ? Vector3.down : Vector3.up;
				}
			}
			// Execute returns at once. Because the coroutine runs on the shot manager, disabling
			// or destroying that component stops the remaining shots.
			shotManager.StartCoroutine(FireBarrageCoroutine(shotManager, isFocusShot, fireDir));
		}
		else
		{
			// 半チャージ時は15回に分けてランダムなバラ撒きショット
			shotManager.StartCoroutine(FireHalfBarrageCoroutine(shotManager));
		}
	}

	private IEnumerator FireBarrageCoroutine(PlayerShotManager shotManager, bool isFocusShot, Vector3 baseDirection)
	{
		if (_fullChargePrefab == null)
		{
			Debug.LogError("ハクメン魂バート弾（フルチャージ）の弾プレハブが設定されていません！");
			yield break;
		}

		// 基準方向が零ベクトルの場合はゲーム状態（上昇/下降）から方向を決定
		if (baseDirection == Vector3.zero)
		{
			// Reached when the focus direction is the default zero vector, or when the move vector
			// was zero, since normalizing zero yields zero in Unity.
			baseDirection = (shotManager.GameStatus == (int)GameManager.GameState.GameMain) ? Vector3.down : Vector3.up;
		}

		// 通常は全方位の90度の円形範囲にランダムに飛ばす、集中撃ちの場合は10度範囲にランダムに飛ばす
		float fanAngle = isFocusShot ? FocusFanAngle : NormalFanAngle;
		float bulletSpeed = isFocusShot ? FocusBulletSpeed : NormalBulletSpeed;
		float duration = isFocusShot ? FocusDuration : NormalDuration;
		int bulletCount = NormalBulletCount;
		// 20 bullets over 0.5 s gives 0.025 s between shots, and 0.25 s / 20 = 0.0125 s when
		// focused. Each WaitForSeconds lasts at least one frame, so the real burst can run longer
		// than its nominal duration.
		float fireInterval = duration > 0 ? duration / bulletCount : 0;

		// The sound plays on shots 0, 4, 8, 12 and 16, which is five times per full burst.
		for (int i = 0; i < bulletCount; i++)
		{
			// 発射中にショットマネージャが破棄されたり別になっていたら中断
			if (shotManager == null || shotManager.FirePoint1 == null) yield break;
			
			Vector3 fireBasePos = shotManager.FirePoint1.position;

			// 基準方向からランダムな角度で拡散
			float randomAngle = Random.Range(-fanAngle / 2f, fanAngle / 2f);
			// Rotates the base direction about Z by the random angle, which ranges from −45° to
			// +45° normally and ±5° when focused.
			Vector3 dir = Quaternion.Euler(0f, 0f, randomAngle) * baseDirection;

			// 生成と初期化
			GameObject go = PlayerBulletPoolHelper.Spawn(_fullChargePrefab, fireBasePos, Quaternion.identity);
			// No rotation is set at spawn, because Initialize turns the sprite from the direction
			// it receives.
			ConvertHakumenBullet_Full full = go.GetComponent<ConvertHakumenBullet_Full>();
			if (full != null)
			{
				full.Initialize(dir, bulletSpeed);
			}

		// 4発に1回の間隔で発射音（魂バーストフル）
		if (i % 4 == 0) SoundManager.Instance.PlaySFX((int)AudioChannel.ENEMY_SHOT, 70);

		// 次弾発射まで待機
		yield return new WaitForSeconds(fireInterval);
		}
	}

	private IEnumerator FireHalfBarrageCoroutine(PlayerShotManager shotManager)
	{
		if (_halfChargePrefab == null)
		{
			Debug.LogError("ハクメン魂バート弾（半チャージ）の弾プレハブが設定されていません！");
			yield break;
		}

		PlayerMovement playerMove = shotManager.GetComponent<PlayerMovement>();
		if (shotManager == null) yield break;

		// 基準方向: 移動中ならその移動方向、停止中ならゲーム状態で決定
		Vector3 baseDirection;
		// The movement is read once before the first shot, so all 15 bullets share one base
		// direction even if the player turns during the burst.
		if (playerMove != null && playerMove.IsMoving())
		{
			baseDirection = playerMove.GetMoveVector().normalized;
		}
		else
		{
			baseDirection = (shotManager.GameStatus == (int)GameManager.GameState.GameMain) ? Vector3.down : Vector3.up;
		}

		if (baseDirection == Vector3.zero)
		{
			baseDirection = (shotManager.GameStatus == (int)GameManager.GameState.GameMain) ? Vector3.down : Vector3.up;
		}

		// 15回に分けて60度の範囲にランダムな方向で発射する
		// 発射間隔は0.4秒/15回 ≈ 0.02666f
		const float halfFireInterval = HalfDuration / HalfBulletCount;

		// 0.4 s / 15 ≈ 0.027 s between shots. The sound plays on shots 0, 4, 8 and 12.
		for (int i = 0; i < HalfBulletCount; i++)
		{
			if (shotManager == null || shotManager.FirePoint1 == null) yield break;

			Vector3 fireBasePos = shotManager.FirePoint1.position;

			// 基準方向から±30度（60度範囲）のランダムな角度で拡散
			float randomAngle = Random.Range(-HalfFanAngle / 2f, HalfFanAngle / 2f);
			Vector3 dir = Quaternion.Euler(0f, 0f, randomAngle) * baseDirection;

			// スプライトの向きを移動方向に合わせる
			float rotAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f;
			// Atan2 measures the travel angle from +X, and subtracting 90° points the sprite's
			// local up along dir, which ConvertHakumenBullet_Half moves along. For example, dir
			// (0,−1) gives −90° − 90° = −180°.
			Quaternion bulletRotation = Quaternion.Euler(0f, 0f, rotAngle);

			// オブジェクトプールから生成（半解放版プレハブ: 当たり判定付き）
			PlayerBulletPoolHelper.Spawn(_halfChargePrefab, fireBasePos, bulletRotation);

		// 4発に1回の間隔で発射音（魂バートハーフ）
		if (i % 4 == 0) SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_CONVERT_SHOT, 70);

		yield return new WaitForSeconds(halfFireInterval);
		}
	}
}
