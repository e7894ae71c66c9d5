using UnityEngine;

public class ConvertHakumenBullet_Half : MonoBehaviour
{
	//ーーーーーーーーーーーーーーーーーー
	// インスペクターでいじる変数
	//ーーーーーーーーーーーーーーーーーー
	[Header("弾の設定")]
	[SerializeField, Tooltip("弾の移動速度")]
	private float speed = 12f;

	/// <summary>
	/// The countdown resets in OnEnable, so a pooled bullet gets its full lifetime again each time
	/// it is reused.
	/// </summary>
	[SerializeField, Tooltip("弾の生存時間（秒）")]
	private float lifetime = 1.5f;

	//ーーーーーーーーーーーーーーーーーー
	// 内部変数
	//ーーーーーーーーーーーーーーーーーー
	private float remainingLifetime;

	//ーーーーーーーーーーーーーーーーーー
	// OnEnable: 有効になるたびに呼ばれる
	//ーーーーーーーーーーーーーーーーーー
	private void OnEnable()
	{
		// 発射されたときに「生存時間」を初期化
		remainingLifetime = lifetime;
	}

	//ーーーーーーーーーーーーーーーーーー
	// Update: 毎フレーム呼ばれるメインループ
	//ーーーーーーーーーーーーーーーーーー
	private void Update()
	{
		// ① 進行処理
		//    弾の上方向（transform.up）に沿って等速で移動
		transform.position += transform.up * speed * Time.deltaTime;

		// ② 生存時間の減少
		remainingLifetime -= Time.deltaTime;

		// ③ プールに戻す処理
		if (remainingLifetime <= 0f)
		{
			// Release runs every frame after expiry unless it deactivates the object; the pool
			// helper handles repeated calls.
			PlayerBulletPoolHelper.Release(this.gameObject);
		}
	}

	//ーーーーーーーーーーーーーーーーーー
	// 画面の壁にあたったら消える
	//ーーーーーーーーーーーーーーーーーー
	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.CompareTag("DeadWall") || collision.CompareTag("DeadWallBottom"))
		{
			PlayerBulletPoolHelper.Release(this.gameObject);
		}
	}
}
