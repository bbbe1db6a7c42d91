using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using CyvaNia.LevelCarryWeight;
using UnityEngine;
using Xunit;

// The patch and the settings are global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyvaNia.LevelCarryWeight.Tests;

public sealed class LevelCarryWeightTests : IDisposable
{
    /// <summary>
    /// Stays null until Start runs, so Dispose can skip unloading a plug-in that was never started.
    /// </summary>
    private LevelCarryWeightPlugin plugin;
    private readonly Player other = new Player();

    /// <summary>
    /// Player.m_localPlayer is static, so each test replaces it; the fractional levels show that
    /// only whole levels count.
    /// </summary>
    public LevelCarryWeightTests()
    {
        Player.m_localPlayer = new Player();
        Player.m_localPlayer.GetSkills().GetSkillList().AddRange(Skills(12.7f, 30.2f, 5f));
    }

    public void Dispose()
    {
        if (plugin != null) Call("OnDestroy");
    }

    // Starts the plug-in as the host does: the game's language is stored, then BepInEx creates it and Unity calls Awake.
    private void Start(string language = "English")
    {
        PlayerPrefs.SetString("language", language);
        plugin = new LevelCarryWeightPlugin();
        Call("Awake");
    }

    /// <summary>
    /// Awake and OnDestroy are non-public instance methods, so they are found and invoked by
    /// reflection on the current plugin.
    /// </summary>
    private void Call(string method) =>
        typeof(LevelCarryWeightPlugin).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);

    /// <summary>
    /// ConfigFile is a dictionary keyed by section and key; the cast expects both settings to be
    /// bound as int.
    /// </summary>
    private ConfigEntry<int> Setting(string key) => (ConfigEntry<int>)plugin.Config[("Progression", key)];

    private static ConfigurationManagerAttributes Attributes(ConfigEntryBase entry) =>
        (ConfigurationManagerAttributes)entry.Description.Tags[0];

    private static List<Skills.Skill> Skills(params float[] levels) =>
        levels.Select(level => new Skills.Skill { m_level = level }).ToList();

    [Fact]
    public void StartAddsWholeLevelsToTheLocalPlayerOnly()
    {
        Start();
        // 300 from the game plus the floored levels 12 + 30 + 5 = 47.
        Assert.Equal(347f, Player.m_localPlayer.GetMaxCarryWeight());
        Assert.Equal(300f, other.GetMaxCarryWeight());
    }

    [Fact]
    public void SettingsChangeTheBonusLive()
    {
        Start();
        Setting("Weight per step").Value = 2;
        Setting("Levels per step").Value = 10;
        // 47 whole levels make 4 full steps of 10, at 2 each: 300 + 8.
        Assert.Equal(308f, Player.m_localPlayer.GetMaxCarryWeight());
    }

    [Theory]
    [InlineData("French", "Poids ajouté", "Tous les X niveaux", "Capacité de portage")]
    [InlineData("fr-CA", "Poids ajouté", "Tous les X niveaux", "Capacité de portage")]
    [InlineData("English", "Weight added", "Every X levels", "Carry capacity")]
    public void LabelsFollowTheLanguage(string language, string weightName, string levelsName, string weightDescription)
    {
        // fr-CA must give the same French labels as French.
        Start(language);
        Assert.Equal(weightName, Attributes(Setting("Weight per step")).DispName);
        Assert.Equal(levelsName, Attributes(Setting("Levels per step")).DispName);
        Assert.StartsWith(weightDescription, Setting("Weight per step").Description.Description);
    }

    [Fact]
    public void EditorStoresWholeNumbersNoLowerThanTheMinimum()
    {
        Start();
        void Type(string key, string text)
        {
            GUILayout.TypedText = text;
            // TextField takes TypedText once and clears it, so the drawer sees only the text set
            // here.
            Attributes(Setting(key)).CustomDrawer(Setting(key));
        }
        Type("Weight per step", "25");
        Assert.Equal(25, Setting("Weight per step").Value);
        // "-" is not a whole number, so the stored value stays 25.
        Type("Weight per step", "-");
        Assert.Equal(25, Setting("Weight per step").Value);
        // -5 parses but is below the minimum of 1, so 1 is stored.
        Type("Levels per step", "-5");
        Assert.Equal(1, Setting("Levels per step").Value);
    }

    [Fact]
    public void UnloadRestoresTheGameValue()
    {
        Start();
        Call("OnDestroy");
        Assert.Equal(300f, Player.m_localPlayer.GetMaxCarryWeight());
    }

    [Fact]
    public void NullSkillIsSkipped() =>
        Assert.Equal(5f, LevelCarryWeightPlugin.BonusFor(new List<Skills.Skill> { null, new Skills.Skill { m_level = 5f } }));

    [Fact]
    public void OutOfRangeInputCancelsTheWholeBonus()
    {
        // A NaN, negative or above-10000 level cancels the whole sum, not just that skill.
        Assert.Equal(10005f, LevelCarryWeightPlugin.BonusFor(Skills(10000f, 5f)));
        Assert.Equal(0f, LevelCarryWeightPlugin.BonusFor(Skills(float.NaN, 5f)));
        Assert.Equal(0f, LevelCarryWeightPlugin.BonusFor(Skills(-1f, 5f)));
        Assert.Equal(0f, LevelCarryWeightPlugin.BonusFor(Skills(10000.5f, 5f)));
        // 512 skills are accepted and 513 cancel; 101 skills at 10000 cancel on their total.
        Assert.Equal(512f, LevelCarryWeightPlugin.BonusFor(Skills(Enumerable.Repeat(1f, 512).ToArray())));
        Assert.Equal(0f, LevelCarryWeightPlugin.BonusFor(Skills(Enumerable.Repeat(1f, 513).ToArray())));
        Assert.Equal(0f, LevelCarryWeightPlugin.BonusFor(Skills(Enumerable.Repeat(10000f, 101).ToArray())));
    }

    [Fact]
    public void NegativeWeightOrStepBelowOneGivesNothing()
    {
        // BonusFor also takes the weight per step and the levels per step; a negative weight or a
        // step under 1 yields 0.
        Assert.Equal(0f, LevelCarryWeightPlugin.BonusFor(Skills(5f), -1, 1));
        Assert.Equal(0f, LevelCarryWeightPlugin.BonusFor(Skills(5f), 1, 0));
    }
}
