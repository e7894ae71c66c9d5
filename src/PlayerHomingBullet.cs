/*
 * Pooled bullet that steers toward a target picked according to the game state and flies along its
 * local up axis. Each frame Update reads the state and Homing retargets when the target is lost or
 * every 0.5 s, then turns toward it and moves forward. The bullet goes back to the pool, or is
 * destroyed without one, when its lifetime ends, it touches a DeadWall, it has no target or the
 * state is Event.
 */
using UnityEngine;
using System.Collections;

public class PlayerHomingBullet : MonoBehaviour, IPlayerAttack
{
    [SerializeField] private float speed = 15f;
    [SerializeField] private float lifetime = 3f;
    [SerializeField] private float power = 1f;

    private GameObject target;
    private float targetRefreshTimer;
    private const float REFRESH_INTERVAL = 0.5f;
    private int gamestatus;
    
    private GameObject poolPrefab;

    /// <summary>
    /// Runs on every activation from the pool, clearing the old target and starting a new lifetime
    /// countdown.
    /// </summary>
    private void OnEnable()
    {
        target = null;
        targetRefreshTimer = 0f;
        StartCoroutine(ReturnToPoolAfter(lifetime));
    }

    public void SetPoolPrefab(GameObject prefab) => poolPrefab = prefab;
    public GameObject GetPoolPrefab() => poolPrefab;
    public float GetPower() => power;
    public PlayerAttackType GetAttackType() => PlayerAttackType.Normal;
    public bool CanDamage(GameObject target) => true;
    public bool ShouldDestroyOnHit() => true;
    public void PlaySpawnSound() => SoundManager.Instance.PlaySFX((int)AudioChannel.SFX_NORMAL_SHOT, 12);

    private void Update()
    {
        // Without a GameManager the bullet behaves as in GameMain.
        gamestatus = GameManager.Instance != null ? GameManager.Instance.GetGameState() : (int)GameManager.GameState.GameMain;
        Homing();
    }

    private void Homing()
    {
        targetRefreshTimer += Time.deltaTime;
        // Retargets when the target was destroyed or deactivated, or every REFRESH_INTERVAL so a
        // nearer enemy can take over.
        if (target == null || !target.activeInHierarchy || targetRefreshTimer >= REFRESH_INTERVAL)
        {
            targetRefreshTimer = 0f;

            if (gamestatus == (int)GameManager.GameState.GameMain)
            {
                target = EnemyManager.Instance.GetNearestEnemyFromPlayer();
            }
            else if (gamestatus == (int)GameManager.GameState.BeforeBossStaging)
            {
                // While the stage 5 boss is spawning, the Boss tag is left out of the search.
                bool isPhase2 = IsStage5Phase2();
                string[] searchTags = isPhase2 
                    ? new[] { "Enemy", "Obstacles", "WadatsumiDragonBullet" } 
                    : new[] { "Boss", "Enemy", "Obstacles", "WadatsumiDragonBullet" };

                var playerObj = (GameManager.Instance != null) 
                                ? PlayerAccess.GetGameObject()
                                : GameObject.FindWithTag("Player");

                if (playerObj == null)
                {
                    ReturnToPool();
                    return;
                }

                target = GetNearestTargetWithTags(searchTags, playerObj.transform.position);
            }
            else if (gamestatus == (int)GameManager.GameState.Event)
            {
                ReturnToPool();
                return;
            }
        }

        // In any other state the old target is kept; with none left the bullet is removed.
        if (target == null)
        {
            ReturnToPool();
            return;
        }

        Vector3 direction = target.transform.position - transform.position;
        if (direction != Vector3.zero)
        {
            // The bullet flies along transform.up, so 90 degrees is subtracted from the x-axis
            // angle: a target straight above gives Atan2 of 90, hence rotation 0.
            Quaternion targetRotation = Quaternion.AngleAxis(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90, Vector3.forward);
            
            float turnSpeed = speed * 3f;
            // The Slerp factor is speed*3*dt, 45*dt by default, about 0.75 per frame at 60 fps, so
            // most of the turn happens within a few frames.
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, turnSpeed * Time.deltaTime);
        }

        transform.position += transform.up * speed * Time.deltaTime;
    }

    private bool IsStage5Phase2()
    {
        if (PlayerInfoManager.stageInfo != PlayerInfoManager.StageInfo.Stage05) return false;
        
        var bossObj = EventSceneManager.Instance.GetBossObject();
        if (bossObj == null) return false;
        
        var boss = bossObj.GetComponent<BossWadatsumi>();
        return boss != null && boss.IsSpawning();
    }

    /// <summary>
    /// Scans the tags in order and keeps the object closest to the reference position, skipping
    /// disabled colliders, conveyor fire objects and invincible bosses. Objects without a
    /// Collider2D count, and on equal distance the first found wins.
    /// </summary>
    private GameObject GetNearestTargetWithTags(string[] tags, Vector3 referencePosition)
    {
        GameObject nearestTarget = null;
        float minDistance = float.MaxValue;
        
        foreach (string tag in tags)
        {
            GameObject[] objects = GameObject.FindGameObjectsWithTag(tag);
            foreach (GameObject obj in objects)
            {
                var col = obj.GetComponent<Collider2D>();
                if (col != null && !col.enabled) continue;
                if (ConveyorFireEffect.IsConveyorFireObject(obj)) continue;
                var bossBase = obj.GetComponent<BossBase>();
                if (bossBase != null && bossBase.IsInvincible) continue;
                
                float dist = Vector3.Distance(referencePosition, obj.transform.position);
                if (dist < minDistance)
                {
                    minDistance = dist;
                    nearestTarget = obj;
                }
            }
        }
        return nearestTarget;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("DeadWall")) ReturnToPool();
    }

    IEnumerator ReturnToPoolAfter(float delay)
    {
        yield return new WaitForSeconds(delay);
        ReturnToPool();
    }

    public void ReturnToPool()
    {
        // Stops the lifetime coroutine so it cannot return the object again after it is reused.
        StopAllCoroutines();
        if (poolPrefab != null && ObjectPooler.Instance != null)
        {
            ObjectPooler.Instance.ReturnToPool(poolPrefab, this.gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
