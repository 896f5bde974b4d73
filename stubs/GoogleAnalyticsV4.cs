// Stand-in for the Google Analytics plugin: an analytics service, not rebuilt; it prints one line
// for each event and screen.
using System;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour {
    public void LogEvent(string category, string action, string label, long value) {
        Console.WriteLine("[analytics] event " + category + "/" + action + (string.IsNullOrEmpty(label) ? "" : " " + label) + (value != 0 ? " " + value : ""));
    }

    public void LogScreen(string name) {
        Console.WriteLine("[analytics] screen " + name);
    }
}
