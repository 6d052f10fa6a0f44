// Stand-in for NGUI: the widgets the first scene uses (setting a label's text prints it with the widget's
// path: that is the screen here) and Localization, which reads NGUI's CSV (a "KEY,<language>..." header).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public int width = 100;
    public float alpha = 1;

    public GameObject cachedGameObject
    {
        get { return gameObject; }
    }
}

public class UILabel : UIWidget
{
    private string m_text;
    public Font trueTypeFont;

    public string text
    {
        get { return m_text; }
        set
        {
            m_text = value;
            Console.WriteLine("[" + transform.path + "] " + value);
        }
    }
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
    public Rect uvRect;
}

public static class Localization
{
    private static string[] s_languages = new string[0];
    private static Dictionary<string, string[]> s_texts = new Dictionary<string, string[]>();
    private static int s_column = -1;
    private static string s_language;

    public static string language
    {
        get { return s_language; }
        set
        {
            s_language = value;
            s_column = Array.IndexOf(s_languages, value);
        }
    }

    public static void LoadCSV(TextAsset asset, bool merge)
    {
        if (!merge)
        {
            s_texts.Clear();
        }
        string[] lines = asset.text.Replace("\r", string.Empty).Split('\n');
        s_languages = lines[0].Split(',');
        for (int i = 1; i < lines.Length; ++i)
        {
            string[] fields = lines[i].Split(',');
            if (fields.Length > 1)
            {
                s_texts[fields[0]] = fields;
            }
        }
        language = s_language;
    }

    // the key itself when there is no text for it
    public static string Get(string key)
    {
        string[] fields;
        return s_texts.TryGetValue(key, out fields) && s_column > 0 && s_column < fields.Length ? fields[s_column] : key;
    }
}
