/*
 * Runs queued work on one background thread and hands each item back to the caller's update loop
 * for its finish callback. Enqueue adds to the thread queue, the loop thread runs ThreadAction and
 * moves the item to the update queue, and Update runs FinishAction there. Init must run first or
 * nothing is processed.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public class ThreadWork
{
    public Action           ThreadAction;
    public Action           FinishAction;
    /// <summary>
    /// Becomes true only after FinishAction has run in Update.
    /// </summary>
    public bool             HasFinished;

    public ThreadWork(Action threadAction, Action finishAction)
    {
        ThreadAction = threadAction;
        FinishAction = finishAction;
        HasFinished = false;
    }
}

public class WorldMapThread
{

    private static readonly ConcurrentQueue<ThreadWork> ThreadQueue = new ConcurrentQueue<ThreadWork>();
    private static readonly ConcurrentQueue<ThreadWork> UpdateQueue = new ConcurrentQueue<ThreadWork>();

    private static Thread _thread;

    public static void Init()
    {
        Release();

        _thread = new Thread(ThreadLoop);
        _thread.Start();
    }

    public static void Update()
    {
        // Caps callbacks at 50 per call, so a large backlog spreads over several calls.
        for (var i = 0; i < 50; i++)
        {
            ThreadWork work;

            if (UpdateQueue.TryDequeue(out work))
            {
                work.FinishAction();
                work.HasFinished = true;
            }
        }
    }

    public static ThreadWork Enqueue(Action threadAction, Action finishAction)
    {
        var work = new ThreadWork(threadAction,finishAction);
        
        ThreadQueue.Enqueue(work);

        return work;
    }

    private static void ThreadLoop()
    {
        // Release or a later Init replaces _thread, so an old loop exits after its current item.
        while (Thread.CurrentThread == _thread)
        {

            try
            {
                ThreadWork work;
                if (ThreadQueue.TryDequeue(out work))
                {
    
                    work.ThreadAction();
                    if (Thread.CurrentThread == _thread) UpdateQueue.Enqueue(work); // a released thread was aborted
                }
            }
            catch (Exception e)
            {
                if (e is ThreadAbortException) break;
                Debug.LogError(e);
            }
            
            // Sleeps 10 ms only when idle, so a backlog runs without pauses.
            if (ThreadQueue.IsEmpty)
                Thread.Sleep(10);
        }
    }

    public static void Release()
    {
        if (_thread != null)
        {
            _thread = null;
        }
    }
}
