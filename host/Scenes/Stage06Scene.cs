using UnityEngine;
using UnityEngine.StandIn;
using static GameHostProgram.SceneBuilder;

namespace GameHostProgram
{
    /// <summary>
    /// Stage06.unity, the boss section: Hakumen (left) with its partner Kuchinawa (right) and the partner's HP bar, the countdown
    /// text beside Hakumen's HP bar, and Hakumen's prefabs: its clone, the enemies it drops in phase 2 (a wave of 小鬼), the moon of
    /// its teleport, the fan bullet, the phase-3 central clone, the vortex bullet and the conveyor fire.
    /// </summary>
    public static class Stage06Scene
    {
        public static void Setup()
        {
            BossStage.Objects stage = BossStage.Setup("stage06_background");
            Text("CountText", stage.Canvas, "", new Vector2(0f, 420f)).gameObject.SetActive(false);

            GameObject kuchinawa = BossStage.Body("Kuchinawa", null, BossStage.ControlPoints[0], rect: true);
            var partner = kuchinawa.AddComponent<SubBossKuchinawa>();
            Set(partner, "hpSlider", BossStage.HpBar("PartnerHP", stage.Canvas, new Vector2(0f, 460f)));

            GameObject hakumen = BossStage.Body("Hakumen", null, BossStage.ControlPoints[2], rect: true);
            hakumen.AddComponent<Animator>();
            var boss = hakumen.AddComponent<BossHakumen>();
            Configure(boss, stage);
            Set(boss, "hpSlider", stage.HpBar);
            Set(boss, "partnerBoss", partner);
            Set(boss, "isInvincibleByPartner", true);
            Set(boss, "hakumenPrefab", ClonePrefab(stage));
            Set(boss, "dropEnemiesWave", AssetData.Load<WaveData>("Enemy/HakumenDropEnemiesWave"));
            Set(boss, "moonEffectPrefab", MoonPrefab(stage.Prefabs));
            Set(boss, "barrageBulletPrefab", BossStage.Bullet("HakumenFanBullet", stage.Prefabs, 0.25f).AddComponent<EnemyBullet>().gameObject);
            GameObject centralClone = Object("HakumenPhase3Clone", stage.Prefabs);
            centralClone.AddComponent<SpriteRenderer>().sprite = Sprite("hakumen");
            Set(boss, "phase3ClonePrefab", centralClone);
            GameObject vortex = BossStage.Bullet("HakumenVortexBullet", stage.Prefabs);
            vortex.AddComponent<HakumenVortexBullet>();
            Set(boss, "vortexBulletPrefab", vortex);
            Set(boss, "fireEffectPrefab", FirePrefab(stage.Prefabs));

            GameObject kooni = Object("Kooni", stage.Prefabs);
            kooni.tag = "Enemy";
            kooni.layer = LayerMask.NameToLayer("Enemy");
            kooni.AddComponent<SpriteRenderer>().sprite = Sprite("kooni");
            kooni.AddComponent<BoxCollider2D>().isTrigger = true;
            kooni.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            kooni.AddComponent<Pauser>();
            kooni.AddComponent<EnemyBase>().enemyType = EnemyBase.ENEMY_TYPE.小鬼;
            foreach (StageData data in stage.EnemySetting.allStageData)
                if (data.Name == "Stage06")
                    foreach (EnemyData enemy in data.enemyDartaList)
                        if (enemy.enemyType == EnemyBase.ENEMY_TYPE.小鬼) enemy.prefab = kooni;
        }

        private static void Configure(BossHakumen boss, BossStage.Objects stage)
        {
            boss.enemyType = EnemyBase.ENEMY_TYPE.ボス_ハクメン;
            Set(boss, "bossEnemyType", EnemyBase.ENEMY_TYPE.ボス_ハクメン);
            Set(boss, "warningPrefab", stage.Warning);
        }

        /// <summary>The clone of the phase-2 shell game: Hakumen's body and script, marked as a clone.</summary>
        private static GameObject ClonePrefab(BossStage.Objects stage)
        {
            GameObject clone = BossStage.Body("Hakumen", stage.Prefabs, Vector2.zero, rect: true);
            clone.name = "HakumenClone";
            clone.AddComponent<Animator>();
            var script = clone.AddComponent<BossHakumen>();
            Configure(script, stage);
            script.isClone = true;
            return clone;
        }

        /// <summary>The moon of the teleport: the moon picture and the mask that slides over it (the eclipse).</summary>
        private static GameObject MoonPrefab(Transform prefabs)
        {
            GameObject moon = Object("MoonEffect", prefabs);
            Object("MoonImage", moon.transform).AddComponent<SpriteRenderer>().sprite = Sprite("moon");
            Object("EclipseMaskObject", moon.transform).AddComponent<SpriteRenderer>().sprite = Sprite("eclipse_mask");
            return moon;
        }

        /// <summary>A flame of the conveyor that circles the field in phase 3; touching it hurts.</summary>
        private static GameObject FirePrefab(Transform prefabs)
        {
            GameObject fire = Object("ConveyorFire", prefabs);
            fire.tag = "Enemy";
            fire.AddComponent<SpriteRenderer>().sprite = Sprite("conveyor_fire");
            fire.AddComponent<CircleCollider2D>().isTrigger = true;
            fire.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            fire.AddComponent<ConveyorFireEffect>();
            return fire;
        }
    }
}
