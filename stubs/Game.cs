// Stand-in for the game (Valheim): the player, its skills and the selected language, as the plug-in uses them.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public sealed class Player
{
    public static Player m_localPlayer;
    public Skills m_skills = new Skills();

    // Not inlined, so that callers always run the patched method.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMaxCarryWeight() => 300f;

    public Skills GetSkills() => m_skills;
}

public sealed class Skills
{
    public List<Skill> m_skills = new List<Skill>();

    public List<Skill> GetSkillList() => m_skills;

    public sealed class Skill
    {
        public float m_level;
    }
}

public sealed class Localization
{
    public static Localization instance { get; } = new Localization();

    public string GetSelectedLanguage() => PlayerPrefs.GetString("language", "English");
}
