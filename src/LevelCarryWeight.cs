/*
 * Adds a bonus to the local player's maximum carry weight that grows with the sum of whole skill
 * levels. Awake binds two settings, labelled in French or English to match the detected game
 * language, then attaches a postfix to the game's carry weight method. On each call for the local
 * player, the postfix reads the current settings and adds the bonus that BonusFor computes.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace CyvaNia.LevelCarryWeight;

[BepInPlugin(Id, "Level Carry Weight by CyvaNia", "1.1.0")]
public sealed class LevelCarryWeightPlugin : BaseUnityPlugin
{
    public const string Id = "cyvania.levelcarryweight";
    private Harmony _harmony;
    /// <summary>
    /// These are static so the static postfix can read the live values on every call. Awake assigns
    /// them before patching, so the postfix never sees them unset.
    /// </summary>
    private static ConfigEntry<int> weightPerStep;
    private static ConfigEntry<int> levelsPerStep;

    private void Awake()
    {
        bool french = UsesFrench();
        weightPerStep = Config.Bind(
            "Progression",
            "Weight per step",
            1,
            new ConfigDescription(
                french
                    ? "Capacité de portage ajoutée à chaque palier de niveaux."
                    : "Carry capacity added for each completed level step.",
                new AcceptableValueRange<int>(0, int.MaxValue),
                new object[] { new ConfigurationManagerAttributes {
                    Category = "Progression",
                    DispName = french ? "Poids ajouté" : "Weight added",
                    CustomDrawer = entry => DrawInteger((ConfigEntry<int>)entry, 0)
                } }));
        levelsPerStep = Config.Bind(
            "Progression",
            "Levels per step",
            1,
            new ConfigDescription(
                french
                    ? "Nombre de niveaux nécessaires pour obtenir le poids ajouté. Le niveau est la somme des niveaux entiers des compétences."
                    : "Number of levels needed to gain the added weight. Character level is the sum of whole skill levels.",
                new AcceptableValueRange<int>(1, int.MaxValue),
                new object[] { new ConfigurationManagerAttributes {
                    Category = "Progression",
                    DispName = french ? "Tous les X niveaux" : "Every X levels",
                    CustomDrawer = entry => DrawInteger((ConfigEntry<int>)entry, 1)
                } }));

        _harmony = new Harmony(Id);
        MethodInfo original = AccessTools.Method(typeof(Player), nameof(Player.GetMaxCarryWeight));
        // If the method is missing or does not return float, no patch is applied and only the
        // settings remain.
        if (original == null || original.ReturnType != typeof(float))
        {
            Logger.LogError("Could not find Valheim's carry weight calculation.");
            return;
        }

        // Priority.Last runs this postfix after other postfixes on the same method, so the bonus
        // is added to their final result.
        HarmonyMethod postfix = new HarmonyMethod(typeof(LevelCarryWeightPlugin), nameof(AddCarryBonus))
        {
            priority = Priority.Last
        };
        _harmony.Patch(original, postfix: postfix);
    }

    private static void DrawInteger(ConfigEntry<int> entry, int minimum)
    {
        // The field is parsed with invariant culture. Text that is not a whole number, such as a
        // lone "-", leaves the stored value unchanged.
        string text = GUILayout.TextField(entry.Value.ToString(CultureInfo.InvariantCulture));
        if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
            entry.Value = Math.Max(minimum, value);
    }

    private static bool UsesFrench()
    {
        string language = PlayerPrefs.GetString("language", "English");
        Type localization = AccessTools.TypeByName("Localization");
        if (localization != null)
        {
            try
            {
                MethodInfo selectedLanguage = AccessTools.Method(localization, "GetSelectedLanguage");
                // An instance method needs the object from the static instance property. A static
                // method is invoked with a null target.
                object instance = selectedLanguage?.IsStatic == false
                    ? AccessTools.PropertyGetter(localization, "instance")?.Invoke(null, null)
                    : null;
                if (selectedLanguage != null && (selectedLanguage.IsStatic || instance != null))
                    language = selectedLanguage.Invoke(instance, null) as string ?? language;
            }
            catch (Exception)
            {
                // The player preference above is sufficient when Valheim's language type changes.
            }
        }

        // The check accepts the language name, its native name, or a code such as "fr" or "fr-CA",
        // in any letter case.
        return string.Equals(language, "French", StringComparison.OrdinalIgnoreCase)
            || string.Equals(language, "Français", StringComparison.OrdinalIgnoreCase)
            || string.Equals(language, "fr", StringComparison.OrdinalIgnoreCase)
            || language.StartsWith("fr-", StringComparison.OrdinalIgnoreCase);
    }

    private void OnDestroy() => _harmony?.UnpatchSelf();

    // Applied after Valheim's own result, so inventory weight and carry upgrades remain intact.
    private static void AddCarryBonus(Player __instance, ref float __result)
    {
        // Only the local player gets the bonus. Other players keep the game's value.
        if (__instance == null || __instance != Player.m_localPlayer) return;

        __result += BonusFor(__instance.GetSkills()?.GetSkillList(), weightPerStep.Value, levelsPerStep.Value);
    }

    internal static float BonusFor(List<Skills.Skill> skills, int addedWeight = 1, int requiredLevels = 1)
    {
        // A negative weight or a step below one yields no bonus, which also keeps the division
        // below from dividing by zero.
        if (skills == null || addedWeight < 0 || requiredLevels < 1) return 0f;

        int count = 0, totalLevel = 0;
        foreach (Skills.Skill skill in skills)
        {
            if (skill == null) continue;

            float level = skill.m_level;
            // The negated comparisons also reject NaN. More than 512 skills, or any level outside
            // 0 to 10000, cancels the whole bonus.
            if (++count > 512 || !(level >= 0f) || !(level <= 10000f)) return 0f;

            // The fraction of each skill is dropped before adding, so levels 12.7, 30.2 and 5 sum
            // to 47.
            totalLevel += (int)level;
            if (totalLevel > 1000000) return 0f;
        }

        // Integer division counts completed steps. With 47 levels, 10 levels per step and a weight
        // of 2, 47 / 10 = 4 and 4 * 2 = 8.
        return (long)(totalLevel / requiredLevels) * addedWeight;
    }
}

// Read by Configuration Manager for a custom editor; other managers ignore it.
internal sealed class ConfigurationManagerAttributes
{
    public string DispName;
    public string Category;
    public Action<ConfigEntryBase> CustomDrawer;
}
