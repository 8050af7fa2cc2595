using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

// The engine's state is shared, so the tests run one at a time, each in a scene of its own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Scene : IDisposable
{
    private readonly TextWriter console = Console.Out;
    protected readonly StringWriter log = new StringWriter();

    protected Scene()
    {
        Engine.Reset();
        Console.SetOut(log);
    }

    public void Dispose() => Console.SetOut(console);

    /// <summary>As the example does: the game started, the object built and its first frame run.</summary>
    protected static GameObject Spawn(string prefab, bool multiplayer = false)
    {
        Host.StartGame(multiplayer);
        var root = Host.Build(prefab);
        Host.Wait(Host.Frame);
        return root;
    }

    protected static void Play(GameObject root, params string[] events)
    {
        foreach (var word in events) Host.Play(root, word);
    }
}
