using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The engine world the tests share: one program at a time, loaded through the host.</summary>
public static class World
{
    /// <summary>Clears the world, sets the command line the scripts read, and loads a program's first scene.</summary>
    public static void Start(string program, params string[] args)
    {
        Reset(args);
        SceneManager.LoadScene(HostScenes.Register(program));
    }

    /// <summary>Loads level01 as the action server (Server) or the lobby client (Client) does on StartGame.</summary>
    public static void LoadLevel01(HRDNetType side, int port, Guid match)
    {
        HostScenes.Register(side == HRDNetType.Server ? "actionserver" : "client");
        HRDGameUtils.Data = new StartGameData { IP = "127.0.0.1", Port = (short)port, MatchID = match };
        HRDGameUtils.DataNetType = side;
        SceneManager.LoadScene(HostScenes.Level01);
    }

    public static void Reset(params string[] args)
    {
        EngineLoop.Reset();
        SetArgs(args);
    }

    public static void SetArgs(params string[] args)
    {
        var all = new string[args.Length + 1];
        all[0] = "host";
        args.CopyTo(all, 1);
        typeof(Environment).GetField("s_commandLineArgs", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, all);
    }

    public static void Step(int frames = 1, float dt = 1f / 30f)
    {
        for (int i = 0; i < frames; i++) EngineLoop.Step(dt);
    }

    /// <summary>Steps frames until the condition holds (network replies arrive between frames).</summary>
    public static void StepUntil(Func<bool> condition, float seconds = 10f, float dt = 1f / 30f)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException("condition not met");
            EngineLoop.Step(dt);
            System.Threading.Thread.Sleep(1);
        }
    }

    /// <summary>Pushes level01's touch stick (LeftStick moves, RightStick aims) one way, or lets it go with Vector2.zero,
    /// and steps the frame in which the stick writes Core's axes.</summary>
    public static void Stick(string name, Vector2 direction)
    {
        var stick = GameObject.Find(name).GetComponent<Joystick>();
        var touch = new UnityEngine.EventSystems.PointerEventData { position = (Vector2)stick.transform.position + direction * 50f };
        if (direction == Vector2.zero) stick.OnPointerUp(touch); else stick.OnPointerDown(touch);
        Step();
    }

    /// <summary>A port free now, below 32768 (the system's own picks start there on Linux, so try at random below).</summary>
    public static int FreePort()
    {
        while (true)
        {
            int port = Random.Next(10000, 32768);
            var l = new TcpListener(IPAddress.Any, port);
            try { l.Start(); }
            catch (SocketException) { continue; }
            l.Stop();
            return port;
        }
    }

    static readonly System.Random Random = new System.Random();
}
