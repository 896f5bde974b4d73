// Stand-in for the AdColony video ad service. Not rebuilt: zones given to Configure have ads; a
// shown video reports finished, and a V4VC video success with the reward set here, on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum ADCVideoZoneType { V4VC }

public static class AdColony {
    public delegate void VideoFinishedDelegate(bool adWasShown);
    public delegate void V4VCResultDelegate(bool success, string name, int amount);

    public static VideoFinishedDelegate OnVideoFinished;
    public static V4VCResultDelegate OnV4VCResult;

    /// <summary>The reward that a V4VC video gives.</summary>
    public static string rewardName = "credits";
    public static int rewardAmount = 3;

    static readonly HashSet<string> _zones = new HashSet<string>();

    public static void Configure(string appVersion, string appId, params string[] zoneIds) {
        Console.WriteLine("[adcolony] configured " + appId);
        _zones.UnionWith(zoneIds);
    }

    public static bool IsVideoAvailable(string zoneId) { return _zones.Contains(zoneId); }
    public static bool IsV4VCAvailable(string zoneId) { return _zones.Contains(zoneId); }
    public static string StatusForZone(string zoneId) { return _zones.Contains(zoneId) ? "active" : "unknown"; }

    public static void ShowVideoAd(string zoneId) {
        bool shown = _zones.Contains(zoneId);
        if (shown) Console.WriteLine("[adcolony] video shown, zone " + zoneId);
        Engine.Later(() => { if (OnVideoFinished != null) OnVideoFinished(shown); });
    }

    public static void ShowV4VC(bool postPopup, string zoneId) {
        bool shown = _zones.Contains(zoneId);
        if (shown) Console.WriteLine("[adcolony] rewarded video shown, zone " + zoneId);
        Engine.Later(() => { if (OnV4VCResult != null) OnV4VCResult(shown, shown ? rewardName : string.Empty, shown ? rewardAmount : 0); });
    }

    public static void OfferV4VC(bool postPopup, string zoneId) { ShowV4VC(postPopup, zoneId); }

    internal static void Reset() {
        _zones.Clear();
        OnVideoFinished = null;
        OnV4VCResult = null;
    }
}
