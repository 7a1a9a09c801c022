using System;
using System.Collections.Generic;

/// <summary>
/// Takes a thread's place where there is no second core: runs every action in its list once a
/// frame, on the game's thread.
/// </summary>
public class FakeThread : SingletonMono<FakeThread>
{
    public List<Action> actions = new List<Action>();

    void Update()
    {
        // A copy, so an action may add or remove actions.
        foreach (Action action in actions.ToArray())
        {
            action();
        }
    }
}
