using TMPro;
using UnityEngine;

public static class NameUtils
{
    static readonly string[] prefixes = { "Red", "Big", "Mad", "Odd", "Shy", "Sly", "Hot", "Icy" };
    static readonly string[] nouns = { "Fox", "Cat", "Owl", "Bee", "Yak", "Ant", "Elk", "Emu" };

    /// <summary>
    /// A random name of 8 characters, such as "MadFox42".
    /// </summary>
    public static string GenerateName()
    {
        return prefixes[Random.Range(0, prefixes.Length)] + nouns[Random.Range(0, nouns.Length)] + Random.Range(10, 100);
    }

    /// <summary>
    /// A child of parent showing text at the given height above it.
    /// </summary>
    public static GameObject CreateHudText(string text, float height, Transform parent, Color color)
    {
        var hud = new GameObject("Hud");
        hud.transform.SetParent(parent, false);
        hud.transform.localPosition = new Vector3(0, height, 0);
        var label = hud.AddComponent<TextMeshPro>();
        label.text = text;
        label.color = color;
        return hud;
    }
}
