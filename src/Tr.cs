using System;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Translation and formatting of %%LID(v1, v2)%% expressions.
/// </summary>
public class Tr {

    private static string _fallbackLanguage = "en";
    private static string _targetLanguage;
    private static Dictionary<string, Dictionary<string, string>> _dict = new Dictionary<string, Dictionary<string, string>>();

    /// <summary>
    /// Provide the culture info for the host system.
    /// </summary>
    public static CultureInfo systemCultureInfo {
        get; private set;
    }

    /// <summary>
    /// Provide culture info for the target locale.
    /// </summary>
    public static CultureInfo targetCultureInfo {
        get; private set;
    }

    /// <summary>
    /// Initialze statics.
    /// </summary>
    static Tr() {
        try {
            var class_Locale = new AndroidJavaClass("java.util.Locale");
            var obj_Locale = class_Locale.CallStatic<AndroidJavaObject>("getDefault");
            var loc_language = obj_Locale.Call<string>("getLanguage");
            var loc_country = obj_Locale.Call<string>("getCountry");
            var locale = loc_language + "-" + loc_country.ToUpper();
            systemCultureInfo = new CultureInfo(locale);
            Debug.Log("[i] Android systemCultureInfo: <" + systemCultureInfo.ToString() + ">");
        }
        catch (Exception) {
            Debug.Log("[!] Tr: exception caught during android system locale detection");
        }
        if (systemCultureInfo == null) {
            systemCultureInfo = new CultureInfo(_fallbackLanguage);
        }
        SetTargetLocale(systemCultureInfo.ToString());
    }

    /// <summary>
    /// Set the target locale for translation and formatting.
    /// There is no restore of the previous locale.
    /// </summary>
    public static void SetTargetLocale(string locale) {
        targetCultureInfo = new CultureInfo(locale);
        _targetLanguage = targetCultureInfo.ToString();
        Debug.Log("[i] Tr will now translate to " + _targetLanguage);
    }

    /// <summary>
    /// Format time for user according to current target culture.
    /// </summary>
    public static string FormatShortTime(DateTime datetime) {
        return datetime.ToString(targetCultureInfo.DateTimeFormat.ShortTimePattern);
    }

    /// <summary>
    /// Translate key with optional formatting arguments.
    /// </summary>
    public string this[string key, params object[] args] {
        get {
            return anslate(key, args);
        }
    }

    /// <summary>
    /// Fetch and language sub-dictionary for language string locale.
    /// </summary>
    private static Dictionary<string, string> GetDictionary(string locale) {
        if (!_dict.ContainsKey(locale)) {
            _dict[locale] = new Dictionary<string, string>();
        }
        return _dict[locale];
    }

    /// <summary>
    /// Translate and format translation key to the current language target.
    /// </summary>
    public static string anslate(string key, params object[] args) {
        return anslateTo(_targetLanguage, key, args);
    }

    /// <summary>
    /// Translate and format translation key to a specific language from the language pack.
    /// </summary>
    public static string anslateTo(string toLocale, string key, params object[] args) {
        // verify key
        if (key == null) {
            Debug.LogError("[!] Tr: null key");
            return string.Empty;
        }
        key = key.Trim();
        if (key.Length == 0) { 
            Debug.LogError("[!] Tr: empty key");
            return string.Empty;
        }

        // regular formatting
        if (key[0] != '.') {
            return string.Format(key, args);
        }

        // ".Xx" .... preserve first character casing 
        bool initialUpper = Char.IsUpper(key[1]);

        // ".XX" ... preserve all uppercase
        bool allUpper = false;
        if (key.Length > 2) {
            if (Char.IsUpper(key[2])) {
                allUpper = true;
            }
        }

        key = key.ToLower();
        string src = null;

        // look for local
        var sublocale = GetDictionary(toLocale);
        if (sublocale.ContainsKey(key)) {
            src = sublocale[key];
        }
        else {
            // look for language only
            if (toLocale.Length > 2) {
                toLocale = toLocale.Substring(0, 2);
                sublocale = GetDictionary(toLocale);
                if (sublocale.ContainsKey(key)) {
                    src = sublocale[key];
                }
            }
            // look for language fallback
            if (src == null) {
                sublocale = GetDictionary(_fallbackLanguage);
                if (sublocale.ContainsKey(key)) {
                    src = sublocale[key];
                }
            }
        }

        // not found, yet
        if (src == null) {
            Debug.LogWarning("[!] Tr: can't resolve key: " + key);
            return src;
        }

        // empty, yet
        if (src.Length == 0) {
            return src;
        }

        // provided arguments
        if (args.Length > 0) {
            var tr_args = new string[args.Length];
            for (int i = 0; i < args.Length; i++) {
                tr_args[i] = anslate(args[i].ToString());
            }
            src = string.Format(src, tr_args);
        }

        if (allUpper) {
            return src.ToUpper();
        }
        if (initialUpper) {
            var builder = new StringBuilder(src);
            builder[0] = Char.ToUpper(src[0]);
            return builder.ToString();
        }
        return src;
    }

    /// <summary>
    /// Clear translations map.
    /// </summary>
    public static void Clear() {
        _dict.Clear();
    }

    /// <summary>
    /// Load translations from resources.
    /// </summary>
    public static void LoadFromTextAsset(string path, bool overlay = false) {
        LoadFromString(Resources.Load<TextAsset>(path).text, overlay);
    }

    /// <summary>
    /// Merge string to translations map.
    /// </summary>
    public static void Merge(string source) {
        Tr.LoadFromString(source, true);
    }

    /// <summary>
    /// Add strings to translations map.
    /// Use overlay to layer data on an existing string.
    /// </summary>
    public static void LoadFromString(string source, bool overlay = false) {

        if (!overlay) {
            Clear();
        }

        var stack = new Stack<string>();
        stack.Push(String.Empty);
        string keyset = null;

        var lines = source.Split(
            new char[] { '\n' }, 
            StringSplitOptions.RemoveEmptyEntries);
        foreach (var start in lines) {
            var line = start.Trim();
            if (line.Length == 0) {
                continue;
            }

            // comments
            if (line[0] == '#') {
                continue;
            }
            // key sets
            if (line[0] == '.') {
                if (line[line.Length - 1] == '{') {
                    string ks = line.Remove(line.Length - 1, 1).Trim();
                    if (ks.Length > 0) {
                        stack.Push(stack.Peek() + ks);
                    }
                }
                else {
                    keyset = line;
                }
                continue;
            }
            // scope end
            if (line[0] == '}') {
                if (stack.Count > 1) {
                    stack.Pop();
                }
                else {
                    throw new UnityException("context stack underflow");
                }
                continue;
            }
                        
            // line
            int pos = line.IndexOf(' ');        
            if (pos == -1) {
                continue;
            }

            // split entry
            var locale = line.Substring(0, pos);
            var translation = line.Substring(pos + 1);

            // determine full key
            var key = keyset != null ? stack.Peek() + keyset : null;

            if (key != null) {
                // find sub-dictionary
                var dict = GetDictionary(locale);

                // append to existing entry or start new
                if (dict.ContainsKey(key)) {
                    dict[key] = dict[key] + '\n' + translation;
                }
                else {
                    dict[key] = translation;
                }
            }
            else {
                throw new UnityException("key not set");
            }
        }
    }
}
