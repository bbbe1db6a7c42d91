// Does the host's part for the plug-in, on the user's input: the game, BepInEx, Unity and Configuration Manager.
using System.Globalization;
using System.Reflection;
using BepInEx.Configuration;
using CyvaNia.LevelCarryWeight;
using UnityEngine;

if (args.Length < 4)
{
    Console.WriteLine("usage: dotnet run --project example -- <language> <weight per step> <levels per step> <skill level>...");
    return 1;
}

// The game stores the selected language.
PlayerPrefs.SetString("language", args[0]);

// BepInEx creates the plug-in and Unity calls Awake.
var plugin = new LevelCarryWeightPlugin();
void Call(string method) =>
    typeof(LevelCarryWeightPlugin).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(plugin, null);
Call("Awake");

// Configuration Manager lists each setting from the attributes in its tags, read by field name.
var settings = plugin.Config.Values.Cast<ConfigEntry<int>>().ToList();
object Attribute(ConfigEntryBase entry, string field)
{
    object attributes = entry.Description.Tags[0];
    return attributes.GetType().GetField(field)!.GetValue(attributes);
}
foreach (var setting in settings)
    Console.WriteLine($"{Attribute(setting, "DispName")}: {setting.Description.Description} = {setting.Value}");

// The game's local player, with the given skill levels, and another player.
var local = Player.m_localPlayer = new Player();
local.GetSkills().GetSkillList().AddRange(
    args.Skip(3).Select(level => new Skills.Skill { m_level = float.Parse(level, CultureInfo.InvariantCulture) }));
Console.WriteLine($"Local player carries {local.GetMaxCarryWeight()}, another player {new Player().GetMaxCarryWeight()}");

// The user types the two texts into the settings' editors.
for (int i = 0; i < settings.Count; i++)
{
    GUILayout.TypedText = args[1 + i];
    ((Action<ConfigEntryBase>)Attribute(settings[i], "CustomDrawer"))(settings[i]);
}
Console.WriteLine($"After typing \"{args[1]}\" and \"{args[2]}\": "
    + string.Join(", ", settings.Select(setting => $"{Attribute(setting, "DispName")} = {setting.Value}"))
    + $"; local player carries {local.GetMaxCarryWeight()}");

// Unity calls OnDestroy when the plug-in unloads.
Call("OnDestroy");
Console.WriteLine($"After unload the local player carries {local.GetMaxCarryWeight()}");
return 0;
