/*
 * Moves a pooled player bullet in a straight line and hands it back to PlayerBulletPoolHelper when
 * its five-second lifetime runs out or it enters a trigger tagged DeadWall or DeadWallBottom.
 * Initialize must run after every spawn, because it resets the timer, normalizes the direction and
 * turns the sprite so its local up faces the direction of travel. For example, direction (1,0)
 * gives 0° − 90° = −90°.
 */
using UnityEngine;

public class ConvertHakumenBullet_Full : MonoBehaviour
{
	// 生存時間
	private float lifetime = 5f;

	// 移動ベクトル
	private Vector3 velocity;

	// 移動速度
	private float speed;

	// 生存時間管理
	private float remainingLifetime;

	//ーーーーーーーーーーーーーーーーーーーーーーーーーー
	// 更新処理 (フレーム毎に呼ばれる)
	//ーーーーーーーーーーーーーーーーーーーーーーーーーー
	private void Update()
	{
		// 1. 移動処理
		transform.position += velocity * speed * Time.deltaTime;

		// 3. 生存時間によるプール戻し処理
		remainingLifetime -= Time.deltaTime;
		if (remainingLifetime <= 0f)
		{
			PlayerBulletPoolHelper.Release(this.gameObject);
		}
	}

	//ーーーーーーーーーーーーーーーーーーーーーーーーーー
	// 画面端（壁やデッドゾーン）に当たったら消去
	//ーーーーーーーーーーーーーーーーーーーーーーーーーー
	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.CompareTag("DeadWall") || collision.CompareTag("DeadWallBottom"))
		{
			PlayerBulletPoolHelper.Release(this.gameObject);
		}
	}

	//ーーーーーーーーーーーーーーーーーーーーーーーーーー
	// 初期化メソッド : 移動方向と速度を受け取る
	//ーーーーーーーーーーーーーーーーーーーーーーーーーー
	public void Initialize(Vector3 direction, float bulletSpeed)
	{
		// 方向ベクトルを正規化
		velocity = direction.normalized;
		speed = bulletSpeed;

		// 生存時間を初期化
		remainingLifetime = lifetime;

		// 2. スプライトの向きを調整
		//    移動方向ベクトルから角度(度数法)を計算
		//    Atan2(y, x)で-π～πの範囲になるので、Rad2Degで度数に戻す
		float angle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg - 90f;

		//    Z軸回転を設定 (2D用)
		transform.rotation = Quaternion.Euler(0f, 0f, angle);

	}
}
