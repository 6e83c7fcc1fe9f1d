/*
 * Stand-in for the phone runtime: the one UI thread, its timers and storyboards. The UI thread is
 * the thread that runs the dispatcher; its SynchronizationContext brings WebClient's completions
 * there and counts the operations in flight. Timers and storyboards run on the dispatcher's own
 * clock, which moves only when the host lets time pass or waits for a storyboard to end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static Dispatcher UI = new Dispatcher();

        class Context : SynchronizationContext
        {
            readonly Dispatcher owner;

            public Context(Dispatcher owner) => this.owner = owner;
            public override void Post(SendOrPostCallback d, object state) => owner.BeginInvoke(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref owner.inFlight);
            public override void OperationCompleted() => Interlocked.Decrement(ref owner.inFlight);
        }

        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<(TimeSpan Due, long Seq, Action Act, bool Settles)> scheduled = new List<(TimeSpan, long, Action, bool)>();
        readonly Context context;
        long seq;
        int inFlight;
        TimeSpan now;

        internal Dispatcher() => context = new Context(this);

        public void BeginInvoke(Action a)
        {
            lock (queue)
            {
                queue.Enqueue(a);
                Monitor.Pulse(queue);
            }
        }

        /// <summary>
        /// A storyboard settles: running until idle lets the clock move on to its end.
        /// </summary>
        internal void Schedule(TimeSpan after, Action a, bool settles) => scheduled.Add((now + after, seq++, a, settles));

        /// <summary>
        /// Lets the clock move on by wait, then runs until nothing is queued, in flight or settling.
        /// Returns false when what was in flight did not end within limit.
        /// </summary>
        internal bool Run(TimeSpan wait, TimeSpan limit)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            TimeSpan target = now + wait;
            DateTime end = DateTime.UtcNow + limit;
            while (true)
            {
                Action a = null;
                lock (queue)
                {
                    if (queue.Count > 0)
                    {
                        a = queue.Dequeue();
                    }
                    else if (inFlight > 0)
                    {
                        if (DateTime.UtcNow > end) return false;
                        Monitor.Wait(queue, 20);
                        continue;
                    }
                }
                if (a == null)
                {
                    var next = scheduled.OrderBy(s => s.Due).ThenBy(s => s.Seq).FirstOrDefault();
                    if (next.Act == null || next.Due > target && !scheduled.Any(s => s.Settles))
                    {
                        if (now < target) now = target;
                        return true;
                    }
                    scheduled.Remove(next);
                    if (next.Due > now) now = next.Due;
                    a = next.Act;
                }
                try
                {
                    a();
                }
                catch (Exception) when (Application.Handle())
                {
                }
                FrameworkElement.LayoutPass(Application.Current?.RootVisual as FrameworkElement);
            }
        }
    }

    public class DispatcherTimer
    {
        int generation;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start() => Arm(++generation);
        public void Stop() => generation++;

        void Arm(int g) => Dispatcher.UI.Schedule(Interval, () =>
        {
            if (g != generation) return;
            Arm(g);
            Tick?.Invoke(this, EventArgs.Empty);
        }, false);
    }
}

namespace System.Windows.Media.Animation
{
    using System.Windows.Threading;

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) => TimeSpan = timeSpan;
        public TimeSpan TimeSpan { get; }
    }

    public class PropertyPath
    {
        public PropertyPath(string path) => Path = path;
        public string Path { get; }
    }

    public class Timeline : DependencyObject
    {
        internal DependencyObject target;
        internal PropertyPath property;

        public Duration Duration { get; set; }
        public event EventHandler Completed;

        internal void End() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class DoubleAnimation : Timeline
    {
        public double? To { get; set; }
    }

    /// <summary>
    /// Sets each animation's To value on its target's property once the longest Duration has passed.
    /// </summary>
    public class Storyboard : Timeline
    {
        public List<Timeline> Children { get; } = new List<Timeline>();

        public static void SetTarget(Timeline timeline, DependencyObject target) => timeline.target = target;
        public static void SetTargetProperty(Timeline timeline, PropertyPath path) => timeline.property = path;

        public void Begin() => Dispatcher.UI.Schedule(Children.Max(c => c.Duration.TimeSpan), () =>
        {
            foreach (DoubleAnimation a in Children.OfType<DoubleAnimation>().Where(a => a.To != null))
            {
                a.target.GetType().GetProperty(a.property.Path).SetValue(a.target, a.To.Value);
            }
            End();
        }, true);
    }
}
