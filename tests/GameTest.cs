using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Fenvaria;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a reset engine, its own saved settings and a captured console; the game
/// is started as the example starts it.
/// </summary>
public abstract class GameTest : IDisposable {
    protected Host host;
    protected readonly StringWriter output = new StringWriter();
    readonly TextWriter _console = Console.Out;
    readonly string _dir = Directory.CreateTempSubdirectory("zigzag-test").FullName;
    HttpListener _server;

    protected Main main { get { return host.scene.main; } }
    protected Player player { get { return main.player; } }

    protected GameTest() {
        Console.SetOut(output);
        foreach (var v in new[] { "CONFIG_URL", "COUPONS_URL", "COUPONS_APP_ID" }) Environment.SetEnvironmentVariable(v, null);
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(_dir, "prefs.json"));
        ResetEngine();
    }

    static void ResetEngine() {
        Engine.Reset();
        UnityEngine.Random.InitState(7);
        ChartboostAdPlugin.instance = new ChartboostAdPlugin();
        RevMobAdPlugin.instance = new RevMobAdPlugin();
        NagScreenAdPlugin.instance = new NagScreenAdPlugin();
    }

    public void Dispose() {
        Console.SetOut(_console);
        if (_server != null) _server.Stop();
        Directory.Delete(_dir, true);
        Assert.Empty(Engine.errors);
    }

    protected void StartGame() {
        host = new Host { realTime = false };
        host.Wait(1);
        Assert.Empty(Engine.errors);
    }

    /// <summary>Quits as the engine does, then starts anew with the same saved settings.</summary>
    protected void Restart() {
        Engine.Quit();
        ResetEngine();
        StartGame();
    }

    protected string WriteFile(string name, string text) {
        var path = Path.Combine(_dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>Starts the server stand-in on a free port with these codes, serving the test's folder.</summary>
    protected string StartServer(string codes) {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _server = GameServer.Start(port, WriteFile("codes.txt", codes), _dir);
        return "http://127.0.0.1:" + port;
    }

    protected void Click(string name) {
        Assert.True(host.Click(name), "no active, interactable button " + name);
    }

    protected static bool Shown(string name) {
        return GameObject.Find(name) != null;
    }

    /// <summary>Runs frames in real time until the condition holds (network answers come in real time).</summary>
    protected void WaitFor(Func<bool> condition, float seconds = 10) {
        for (float t = 0; t < seconds && !condition(); t += Host.FrameSeconds) {
            Engine.Frame(Host.FrameSeconds);
            Thread.Sleep((int)(Host.FrameSeconds * 1000));
        }
        Assert.True(condition());
    }

    /// <summary>Runs to the end of the part that the player is on, and taps there.</summary>
    protected void Turn() {
        Assert.True(player.gameObject.activeSelf, "the player fell before the turn");
        var part = main.track.parts.Find(p => p.direction == player.transform.forward && p.Contains(player.transform.position));
        while (player.gameObject.activeSelf && Vector3.Dot(player.transform.position - part.transform.position, part.direction) < part.length) {
            host.Frame();
        }
        host.Run("tap");
    }

    /// <summary>Plays a new run: some turns, then off the track.</summary>
    protected void PlayRun(int turns) {
        WaitFor(() => Shown("GameplayPage") && player.gameObject.activeSelf, 3);
        for (int i = 0; i < turns; i++) Turn();
        Die();
    }

    protected void Die() {
        while (player.gameObject.activeSelf) host.Frame();
        host.Wait(1);
    }

    /// <summary>A powerup placed where the player is.</summary>
    protected static Powerup PlacePowerup(Vector3 at, Powerup.PowerupType type, float value = 1) {
        var p = new GameObject(type.ToString()).AddComponent<Powerup>();
        p.transform.position = at;
        p.powerupType = type;
        p.value = value;
        return p;
    }
}
