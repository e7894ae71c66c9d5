using UnityEngine;

/// <summary>
/// ツクモの魂バート弾。L と R の2発1組で自機の位置から出て、L は左・R は右へ開いてから、
/// ショットの向き（ザコ戦は下、それ以外は上）へ曲がってまっすぐ飛ぶ。
/// 画面端（DeadWall）に当たるか生存時間が切れたらプールへ戻る。
/// </summary>
public class ConvertTsukumoBullet : MonoBehaviour, IPoolablePlayerBullet
{
	//ーーーーーーーーーーーーーーーーーー
	// インスペクターでいじる変数
	//ーーーーーーーーーーーーーーーーーー
	[Header("弾の設定")]
	[SerializeField, Tooltip("半チャージ時の弾の移動速度")]
	private float halfChargeSpeed = 9f;

	[SerializeField, Tooltip("フルチャージ時の弾の移動速度")]
	private float fullChargeSpeed = 12f;

	[SerializeField, Tooltip("弾の生存時間（秒）")]
	private float lifetime = 3f;

	[Header("L/R の開き")]
	[SerializeField, Tooltip("発射直後に進行方向から左右へ開く角度（度）")]
	private float spreadAngle = 60f;

	[SerializeField, Tooltip("開いた向きからショットの向きへ戻る速さ（度/秒）")]
	private float returnTurnSpeed = 120f;

	//ーーーーーーーーーーーーーーーーーー
	// 内部変数
	//ーーーーーーーーーーーーーーーーーー
	private bool fullPower;
	private bool isL;
	private Vector3 forward;
	private float speed;
	private float remainingLifetime;

	/// <summary>
	/// 進行方向とショットの向きの差（度、Z軸回り）。±spreadAngle から 0 へ近づく
	/// </summary>
	private float currentAngle;

	/// <summary>
	/// プレハブの大きさ。半チャージで TsukumoShotStrategy が 0.6 に縮めても、プールに戻るときにこの大きさへ戻す
	/// </summary>
	private Vector3 defaultScale = Vector3.one;

	private SpriteRenderer spriteRenderer;

	private void Awake()
	{
		// Awake runs once, when the pool or Instantiate creates the object, before any spawn
		// callback has touched the scale.
		defaultScale = transform.localScale;
		spriteRenderer = GetComponent<SpriteRenderer>();
	}

	//ーーーーーーーーーーーーーーーーーー
	// プール取り出し時: 向き・速度・生存時間を決める
	//ーーーーーーーーーーーーーーーーーー
	public void OnSpawnedFromPool()
	{
		// This runs after the strategy's callback on both spawn paths, so fullPower and isL already
		// hold this shot's values and the scale the strategy set is left alone.
		PlayerShotManager shotManager = PlayerAccess.GetShotManager();
		forward = (shotManager != null && shotManager.GameStatus != (int)GameManager.GameState.GameMain) ? Vector3.up : Vector3.down;
		speed = fullPower ? fullChargeSpeed : halfChargeSpeed;
		remainingLifetime = lifetime;

		// A positive Z turn moves "up" towards the left and "down" towards the right, so the sign
		// that opens towards screen left depends on the shot direction.
		Vector3 side = isL ? Vector3.left : Vector3.right;
		float turnSign = (forward.x * side.y - forward.y * side.x) >= 0f ? 1f : -1f;
		currentAngle = spreadAngle * turnSign;
		ApplyHeading();
	}

	//ーーーーーーーーーーーーーーーーーー
	// プール返却時: 次の発射のために状態を戻す
	//ーーーーーーーーーーーーーーーーーー
	public void OnReturnedToPool()
	{
		fullPower = false;
		isL = false;
		speed = 0f;
		remainingLifetime = 0f;
		currentAngle = 0f;
	}

	private void OnDisable()
	{
		// The scale is restored whenever the bullet is switched off, which covers every way back
		// into the pool. The next spawn's callback then starts from the prefab size: a full charge
		// after a half charge comes out full size, and a half charge shrinks it again.
		transform.localScale = defaultScale;
	}

	//ーーーーーーーーーーーーーーーーーー
	// Update: 開いた向きからショットの向きへ曲がりながら進む
	//ーーーーーーーーーーーーーーーーーー
	private void Update()
	{
		currentAngle = Mathf.MoveTowards(currentAngle, 0f, returnTurnSpeed * Time.deltaTime);
		ApplyHeading();

		Vector3 moveDirection = Quaternion.Euler(0f, 0f, currentAngle) * forward;
		transform.position += moveDirection * speed * Time.deltaTime;

		remainingLifetime -= Time.deltaTime;
		if (remainingLifetime <= 0f)
		{
			PlayerBulletPoolHelper.Release(gameObject);
		}
	}

	/// <summary>
	/// 絵はショットの向きに合わせて反転済み（flipY）なので、ショットの向きからのずれだけ傾ける
	/// </summary>
	private void ApplyHeading()
	{
		transform.rotation = Quaternion.Euler(0f, 0f, currentAngle);
	}

	//ーーーーーーーーーーーーーーーーーー
	// 画面の壁にあたったら消える
	//ーーーーーーーーーーーーーーーーーー
	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.CompareTag("DeadWall") || collision.CompareTag("DeadWallBottom"))
		{
			PlayerBulletPoolHelper.Release(gameObject);
		}
	}

	/// <summary>
	/// フルチャージ弾かどうか。発射時の速度を切り替える（生成コールバックで設定し、OnSpawnedFromPool で読む）
	/// </summary>
	public void SetFullPower(bool b)
	{
		fullPower = b;
	}

	/// <summary>
	/// L（左へ開く）か R（右へ開く）か。R は絵を左右反転して L と対にする
	/// </summary>
	public void SetIsL(bool b)
	{
		isL = b;
		if (spriteRenderer == null)
		{
			spriteRenderer = GetComponent<SpriteRenderer>();
		}

		if (spriteRenderer != null)
		{
			spriteRenderer.flipX = !isL;
		}
	}
}
