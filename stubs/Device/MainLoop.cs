// Stand-in for the phone's main (UI) thread: one thread that runs queued actions, with the
// Dispatcher and SynchronizationContext MAUI's platform layer would give it.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Lornezo.Device;

public class MainLoop : SynchronizationContext, IDispatcherProvider, IDispatcher
{
    readonly BlockingCollection<Action> queue = new();
    readonly Thread thread;
    readonly Action<string> report;
    int running;

    /// <summary>Starts the thread; report gets what a crash on the main thread would show.</summary>
    public MainLoop(Action<string> report)
    {
        this.report = report;
        var started = new ManualResetEventSlim();
        thread = new Thread(() =>
        {
            SetSynchronizationContext(this);
            started.Set();
            foreach (var action in queue.GetConsumingEnumerable())
                RunOne(action);
        }) { IsBackground = true, Name = "main" };
        thread.Start();
        started.Wait();
    }

    public bool IsMainThread => Thread.CurrentThread == thread;

    void RunOne(Action action)
    {
        Interlocked.Increment(ref running);
        try { action(); }
        catch (Exception ex) { report("CRASH (main thread): " + ex); }
        finally { Interlocked.Decrement(ref running); }
    }

    public void Post(Action action) => queue.Add(action);

    /// <summary>Runs func on the main thread and waits for its result.</summary>
    public T Invoke<T>(Func<T> func)
    {
        if (IsMainThread) return func();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(() =>
        {
            try { done.SetResult(func()); }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    /// <summary>Workers of the thread pool that are running something now.</summary>
    public static int BusyWorkers()
    {
        ThreadPool.GetMaxThreads(out int max, out _);
        ThreadPool.GetAvailableThreads(out int free, out _);
        return max - free;
    }

    /// <summary>The fewest workers busy over a short while.</summary>
    public static int IdleWorkers()
    {
        int fewest = BusyWorkers();
        for (int i = 0; i < 5; i++)
        {
            Thread.Sleep(10);
            fewest = Math.Min(fewest, BusyWorkers());
        }
        return fewest;
    }

    /// <summary>
    /// Waits until nothing is queued for the main thread and no more workers of the thread pool
    /// are busy than while the app is idle, for a short while in a row, or until the limit.
    /// </summary>
    public void WaitUntilQuiet(int idle, TimeSpan limit)
    {
        var end = DateTime.UtcNow + limit;
        int calm = 0;
        while (DateTime.UtcNow < end && calm < 4)
        {
            Thread.Sleep(50);
            bool quiet = queue.Count == 0 && Volatile.Read(ref running) == 0 && BusyWorkers() <= idle;
            calm = quiet ? calm + 1 : 0;
        }
    }

    // SynchronizationContext: await resumes on the main thread, as on a phone.
    public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
    public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return true; });
    public override SynchronizationContext CreateCopy() => this;

    // IDispatcherProvider / IDispatcher: what MAUI's Dispatcher and MainThread use.
    public IDispatcher GetForCurrentThread() => this;
    public bool IsDispatchRequired => !IsMainThread;
    public bool Dispatch(Action action) { Post(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Post(action));
        return true;
    }
    public IDispatcherTimer CreateTimer() => new LoopTimer(this);

    class LoopTimer : IDispatcherTimer
    {
        readonly MainLoop loop;
        Timer timer;
        public LoopTimer(MainLoop loop) => this.loop = loop;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;
        public void Start()
        {
            Stop();
            timer = new Timer(_ => loop.Post(() =>
            {
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }
        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
