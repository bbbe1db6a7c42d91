// Stand-in for the Unity engine: only the members the plug-in calls, in memory.
using System.Collections.Generic;

namespace UnityEngine;

public abstract class MonoBehaviour;

public static class PlayerPrefs
{
    private static readonly Dictionary<string, string> values = new();

    public static string GetString(string key, string defaultValue) => values.GetValueOrDefault(key, defaultValue);

    public static void SetString(string key, string value) => values[key] = value;
}

public static class GUILayout
{
    /// <summary>What the user types into the next field drawn; the host sets it before drawing.</summary>
    public static string TypedText;

    public static string TextField(string text)
    {
        string shown = TypedText ?? text;
        TypedText = null;
        return shown;
    }
}
