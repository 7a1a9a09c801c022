// Stands in for the maker's native net library: the task loop that every loop kind of its core shares.
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// One named loop of the native core. Its work runs on background tasks; whatever is meant for
/// the game is queued here and run by <see cref="Pump"/> on the game's thread, in arrival order.
/// </summary>
internal abstract class TaskLoop
{
    /// <summary>A queued call for the game's thread; Recv marks a received task.</summary>
    private readonly struct Item
    {
        internal Item(Action run, bool recv)
        {
            Run = run;
            Recv = recv;
        }

        internal readonly Action Run;
        internal readonly bool Recv;
    }

    private readonly object _queueLock = new object();
    private Queue<Item> _queue = new Queue<Item>();
    private int _recvCount;

    protected TaskLoop(string name)
    {
        Name = name;
    }

    internal string Name { get; }

    /// <summary>Received tasks waiting for Pump.</summary>
    internal int RecvCount => Volatile.Read(ref _recvCount);

    internal abstract void Run();

    /// <summary>Stops the loop as the game asked, with the callback that reports it.</summary>
    internal abstract void Quit();

    /// <summary>Stops the loop with no callback (loop destroyed or replaced, application quit).</summary>
    internal abstract void Shutdown();

    protected void Enqueue(Action run)
    {
        lock (_queueLock)
        {
            _queue.Enqueue(new Item(run, false));
        }
    }

    protected void EnqueueRecv(Action run)
    {
        lock (_queueLock)
        {
            _queue.Enqueue(new Item(run, true));
            _recvCount++;
        }
    }

    /// <summary>Drops the received tasks not yet handed over; other callbacks stay queued.</summary>
    internal void ClearRecv()
    {
        lock (_queueLock)
        {
            Queue<Item> kept = new Queue<Item>();
            foreach (Item item in _queue)
            {
                if (!item.Recv)
                {
                    kept.Enqueue(item);
                }
            }
            _queue = kept;
            _recvCount = 0;
        }
    }

    /// <summary>
    /// Runs the items queued when the call began. An item that throws leaves the rest queued for
    /// the next call.
    /// </summary>
    internal void Pump()
    {
        int count;
        lock (_queueLock)
        {
            count = _queue.Count;
        }
        BeforePump(RecvCount);
        for (int i = 0; i < count; i++)
        {
            Item item;
            lock (_queueLock)
            {
                if (_queue.Count == 0)
                {
                    break;
                }
                item = _queue.Dequeue();
                if (item.Recv)
                {
                    _recvCount--;
                }
            }
            item.Run();
        }
        AfterPump(RecvCount);
    }

    /// <summary>Sees the backlog before the queued items run.</summary>
    protected virtual void BeforePump(int backlog)
    {
    }

    /// <summary>Sees the backlog after the queued items ran.</summary>
    protected virtual void AfterPump(int backlog)
    {
    }
}
