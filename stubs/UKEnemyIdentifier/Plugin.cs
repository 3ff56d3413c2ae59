// Stand-in for the UKEnemyIdentifier plugin: a plugin of its own that tells other plugins which
// enemy hurt the player. Plain: only what UltraNightmare uses.
using System;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UKEnemyIdentifier
{
    [BepInPlugin("stub.ukenemyidentifier", "UKEnemyIdentifier", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        // The manager belongs to the scene, so listeners added in one level go with it.
        void Awake()
        {
            new Harmony("stub.ukenemyidentifier").PatchAll();
            SceneManager.sceneLoaded += (scene, mode) => new GameObject("EnemyIdentifierManager").AddComponent<EnemyIdentifierManager>();
        }
    }

    public class EnemyId
    {
        public string FullName;
    }

    public class EnemyIdentifierManager : MonoSingleton<EnemyIdentifierManager>
    {
        public event Action<PlayerHurtEvent> OnPlayerHurt;

        public class PlayerHurtEvent
        {
            public EnemyId EnemyId;
            public bool PlayerIsKilled;
        }

        // Raised for each hit, before the game takes the damage and reacts to a death.
        [HarmonyPatch(typeof(NewMovement), "GetHurt")]
        static class ReportHit
        {
            static void Prefix(NewMovement __instance, int damage, GameObject source)
            {
                if (__instance.hp <= 0) return;
                Instance.OnPlayerHurt?.Invoke(new PlayerHurtEvent
                {
                    EnemyId = source == null ? null : new EnemyId { FullName = source.name },
                    PlayerIsKilled = __instance.hp - damage <= 0
                });
            }
        }
    }
}
