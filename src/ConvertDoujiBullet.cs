using UnityEngine;

/// <summary>
/// ドウジの魂バート弾（道路標識）。プールから出るたびに向きと速度を決め直し、ショットの向き（ザコ戦は下、それ以外は上）へまっすぐ飛ぶ。
/// 画面端（DeadWall）に当たるか生存時間が切れたらプールへ戻る。
/// </summary>
public class ConvertDoujiBullet : MonoBehaviour, IPoolablePlayerBullet
{
	//ーーーーーーーーーーーーーーーーーー
	// インスペクターでいじる変数
	//ーーーーーーーーーーーーーーーーーー
	[Header("弾の設定")]
	[SerializeField, Tooltip("半チャージ時の弾の移動速度")]
	private float halfChargeSpeed = 10f;

	[SerializeField, Tooltip("フルチャージ時の弾の移動速度")]
	private float fullChargeSpeed = 14f;

	[SerializeField, Tooltip("弾の生存時間（秒）")]
	private float lifetime = 3f;

	//ーーーーーーーーーーーーーーーーーー
	// 内部変数
	//ーーーーーーーーーーーーーーーーーー
	private bool fullPower;
	private Vector3 direction;
	private float speed;
	private float remainingLifetime;

	/// <summary>
	/// プレハブの大きさ。半チャージで DoujiShotStrategy が 0.5 に縮めても、プールに戻るときにこの大きさへ戻す
	/// </summary>
	private Vector3 defaultScale = Vector3.one;

	private void Awake()
	{
		// Awake runs once, when the pool or Instantiate creates the object, before any spawn
		// callback has touched the scale.
		defaultScale = transform.localScale;
	}

	//ーーーーーーーーーーーーーーーーーー
	// プール取り出し時: 向き・速度・生存時間を決める
	//ーーーーーーーーーーーーーーーーーー
	public void OnSpawnedFromPool()
	{
		// This runs after the strategy's callback on both spawn paths, so fullPower already holds
		// this shot's charge and the scale the strategy set is left alone.
		PlayerShotManager shotManager = PlayerAccess.GetShotManager();
		direction = (shotManager != null && shotManager.GameStatus != (int)GameManager.GameState.GameMain) ? Vector3.up : Vector3.down;
		speed = fullPower ? fullChargeSpeed : halfChargeSpeed;
		remainingLifetime = lifetime;
	}

	//ーーーーーーーーーーーーーーーーーー
	// プール返却時: 次の発射のために状態を戻す
	//ーーーーーーーーーーーーーーーーーー
	public void OnReturnedToPool()
	{
		fullPower = false;
		speed = 0f;
		remainingLifetime = 0f;
	}

	private void OnDisable()
	{
		// The scale is restored whenever the bullet is switched off, which covers every way back
		// into the pool. The next spawn's callback then starts from the prefab size: a full charge
		// after a half charge comes out full size, and a half charge shrinks it again.
		transform.localScale = defaultScale;
	}

	//ーーーーーーーーーーーーーーーーーー
	// Update: 移動と生存時間
	//ーーーーーーーーーーーーーーーーーー
	private void Update()
	{
		transform.position += direction * speed * Time.deltaTime;

		remainingLifetime -= Time.deltaTime;
		if (remainingLifetime <= 0f)
		{
			PlayerBulletPoolHelper.Release(gameObject);
		}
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
}
