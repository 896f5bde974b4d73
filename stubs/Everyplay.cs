// Stand-in for the Everyplay replay recording service. Not rebuilt: it keeps the recording state,
// raises the events and prints what is played or shared.
using System;
using UnityEngine;

public static class Everyplay {
    public delegate void ReadyForRecordingDelegate(bool enabled);
    public delegate void RecordingStartedDelegate();
    public delegate void RecordingStoppedDelegate();
    public delegate void ThumbnailTextureReadyDelegate(Texture2D texture, bool portrait);

    static ReadyForRecordingDelegate _readyForRecording;
    static bool _recording, _hasRecording;
    static Texture2D _thumbnailTarget;

    /// <summary>Each listener hears that recording is ready on the next frame.</summary>
    public static event ReadyForRecordingDelegate ReadyForRecording {
        add { _readyForRecording += value; Engine.Later(() => value(true)); }
        remove { _readyForRecording -= value; }
    }

    public static event RecordingStartedDelegate RecordingStarted;
    public static event RecordingStoppedDelegate RecordingStopped;
    public static event ThumbnailTextureReadyDelegate ThumbnailTextureReady;

    /// <summary>
    /// Recording is supported on every device here, unlike Everyplay, whose answer depends on the
    /// device.
    /// </summary>
    public static bool IsRecordingSupported() { return true; }
    public static bool IsRecording() { return _recording; }

    public static void StartRecording() {
        if (_recording) return;
        _recording = true;
        Console.WriteLine("[everyplay] recording started");
        if (RecordingStarted != null) RecordingStarted();
    }

    public static void StopRecording() {
        if (!_recording) return;
        _recording = false;
        _hasRecording = true;
        Console.WriteLine("[everyplay] recording stopped");
        if (RecordingStopped != null) RecordingStopped();
    }

    public static void SetThumbnailTargetTexture(Texture2D texture) { _thumbnailTarget = texture; }

    /// <summary>
    /// The texture reaches listeners as it is, with no frame drawn into it, where Everyplay fills
    /// it from the recording.
    /// </summary>
    public static void TakeThumbnail() {
        if (_thumbnailTarget is null) return;
        Console.WriteLine("[everyplay] thumbnail taken");
        if (ThumbnailTextureReady != null) ThumbnailTextureReady(_thumbnailTarget, Screen.height > Screen.width);
    }

    public static void SetMetadata(string key, object value) { Console.WriteLine("[everyplay] metadata " + key + " = " + value); }

    public static void PlayLastRecording() { Console.WriteLine(_hasRecording ? "[everyplay] playing the last recording" : "[everyplay] no recording to play"); }
    public static void ShowSharingModal() { Console.WriteLine(_hasRecording ? "[everyplay] sharing the last recording" : "[everyplay] no recording to share"); }
    public static void Show() { Console.WriteLine("[everyplay] replays shown"); }

    internal static void Reset() {
        _readyForRecording = null;
        RecordingStarted = null;
        RecordingStopped = null;
        ThumbnailTextureReady = null;
        _recording = false;
        _hasRecording = false;
        _thumbnailTarget = null;
    }
}
