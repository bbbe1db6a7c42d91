/*
 * Raises the local player's maximum carry weight by half the sum of their whole skill levels,
 * using a Harmony postfix on Player.GetMaxCarryWeight that Awake applies and OnDestroy removes.
 * The postfix runs with last priority, so it adds to whatever earlier postfixes have returned.
 */
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;

namespace CyvaNia.LevelCarryWeight
{
    [BepInPlugin(Id, "Level Carry Weight", "1.0.0")]
    public sealed class LevelCarryWeightPlugin : BaseUnityPlugin
    {
        public const string Id = "cyvania.levelcarryweight";

        Harmony _harmony;

        void Awake()
        {
            _harmony = new Harmony(Id);

            var method = AccessTools.Method(typeof(Player), nameof(Player.GetMaxCarryWeight), new System.Type[0]);
            // If the method is missing or does not return a float, nothing is patched and carry
            // weight stays unchanged.
            if (method == null || method.ReturnType != typeof(float))
            {
                Logger.LogError("Could not find Valheim's carry weight calculation.");
                return;
            }

            var postfix = new HarmonyMethod(typeof(LevelCarryWeightPlugin), nameof(AddCarryBonus))
            {
                priority = Priority.Last
            };
            _harmony.Patch(method, postfix: postfix);
        }

        void OnDestroy()
        {
            _harmony?.UnpatchSelf();
        }

        static void AddCarryBonus(Player __instance, ref float __result)
        {
            // Only the local player gets the bonus.
            if (__instance == null || __instance != Player.m_localPlayer) return;
            __result += BonusFor(__instance.GetSkills()?.GetSkillList());
        }

        internal static int BonusFor(List<Skills.Skill> skills)
        {
            if (skills == null) return 0;

            const int maxSkills = 512;
            const float maxSkillLevel = 10000f;
            const int maxRawTotal = 1000000;

            int inspected = 0;
            int rawTotal = 0;
            foreach (var skill in skills)
            {
                if (skill == null) continue;
                float level = skill.m_level;
                // The negated comparisons also reject NaN. Having more than 512 skills or any
                // level outside 0 to 10000 gives no bonus at all.
                if (++inspected > maxSkills || !(level >= 0f) || !(level <= maxSkillLevel)) return 0;

                // The cast truncates, so levels 15.7 and 20.4 add 35, and integer division then
                // returns 17.
                rawTotal += (int)level;
                if (rawTotal > maxRawTotal) return 0;
            }

            return rawTotal / 2;
        }
    }
}
