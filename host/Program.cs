// The example host: does the engine's part for the game's scripts (registers the scenes and
// prefabs, loads the program's first scene, runs the frames).
// dotnet run --project host -- lobby|actionserver|client|listener [args]
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("usage: host lobby|actionserver|client|listener [args]");
            return 2;
        }
        string scene = HostScenes.Register(args[0]);
        if (scene == null)
        {
            Console.WriteLine("unknown program: " + args[0]);
            return 2;
        }
        Application.targetFrameRate = 30;
        SceneManager.LoadScene(scene);
        EngineLoop.Run();
        return 0;
    }
}
