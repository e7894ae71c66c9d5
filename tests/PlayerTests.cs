/*
 * Checks that a player root makes itself the only player and restores the saved run state into
 * health and shots on its first step. It also checks that a second root is thrown away, and that
 * destroying the player writes its live state back over whatever the info store held by then.
 */
using GameHostProgram;
using UnityEngine;
using Xunit;
using static GameTests.TestSupport;

namespace GameTests
{
    /// <summary>As far as the music room's player access brings it in: one player root and the run state it carries.</summary>
    public class PlayerTests
    {
        /// <summary>
        /// Puts the root and its sibling components on one object. PlayerBindingsBootstrap is not
        /// added here, so finding it after a step shows that the root adds it.
        /// </summary>
        private static GameObject Player()
        {
            var go = new GameObject("Player");
            go.AddComponent<PlayerRoot>();
            go.AddComponent<PlayerHealth>();
            go.AddComponent<PlayerMovement>();
            go.AddComponent<PlayerShotManager>();
            go.AddComponent<PlayerBombManager>();
            return go;
        }

        [Fact]
        public void PlayerRootKeepsOnePlayer_RestoresTheRunState_AndWritesItBackWhenDestroyed()
        {
            GameHost host = Boot("Title");
            PlayerInfoManager.SetInfo(8, 3, 50, 1, 2, 1, true);
            GameObject player = Player();
            // The registration and the restore both wait for this step, so the access calls below
            // read the stored health of 3 and shot level of 2.
            host.Step();
            Assert.Same(player, PlayerAccess.GetGameObject());
            Assert.Equal(3, PlayerAccess.GetHealth().GetCurrentHealth());
            Assert.Equal(2, PlayerAccess.GetShotManager().GetNormalShotLevel());
            Assert.NotNull(player.GetComponent<PlayerBindingsBootstrap>());

            GameObject second = Player();
            host.Step();
            Assert.True(second == null);
            Assert.True(Logged("[PlayerRoot] 重複インスタンスを破棄します。"));

            // Other values are written into the store first, so the check below passes only if
            // destruction copies the player's own state back. The money of 70 survives because it
            // is not among the values written back.
            PlayerInfoManager.SetInfo(PlayerInfoManager.DEFAULT_MAXHP, PlayerInfoManager.DEFAULT_MAXHP, 70, 0, 1, 0, false);
            Object.Destroy(player);
            host.Step();
            Assert.Null(PlayerAccess.GetGameObject());
            Assert.Equal((8, 3, 70, 1, 2, 1, true), (PlayerInfoManager.g_MAXHP, PlayerInfoManager.g_CURRENTHP, PlayerInfoManager.g_KONNUM,
                PlayerInfoManager.g_BOMBNUM, PlayerInfoManager.g_SHOT_LV, PlayerInfoManager.g_SPEED_LV, PlayerInfoManager.g_IS_SHIELD));
        }
    }
}
