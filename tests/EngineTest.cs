using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of tests that run the game's behaviours: a fresh engine and data folder for each test.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        EngineHost.Reset();
        Application.persistentDataPath = dataPath;
    }

    /// <summary>
    /// Runs frames of the given length.
    /// </summary>
    protected static void Frames(int count, float deltaTime = 1f / 60f)
    {
        for (int i = 0; i < count; i++)
        {
            EngineHost.Frame(deltaTime);
        }
    }

    /// <summary>
    /// Runs frames of the given length, each with a short real sleep for network answers, until
    /// done; at most 1000.
    /// </summary>
    protected static void FramesUntil(Func<bool> done, float deltaTime = 1f / 60f)
    {
        for (int i = 0; i < 1000 && !done(); i++)
        {
            Frames(1, deltaTime);
            Thread.Sleep(2);
        }
        Assert.True(done());
    }

    /// <summary>
    /// The race countdown's clock is the server's, in real time: it is moved on past the start.
    /// </summary>
    protected static void EndCountdown()
    {
        MultiplayerHelper.ServerTime += Race.Instance.StartDelay;
        Frames(1);
    }

    public virtual void Dispose()
    {
        EngineHost.Reset();
        if (Directory.Exists(dataPath))
        {
            Directory.Delete(dataPath, true);
        }
    }
}
