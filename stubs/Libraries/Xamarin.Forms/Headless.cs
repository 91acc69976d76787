// Stands in for Xamarin.Forms (headless): the host API the phone drives (main-thread queue, dialogs, device inputs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Headless
{
    public static class MainThread
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static int work;
        static int generation;
        static Exception crash;
        static QueueContext context = new QueueContext(0);

        public static SynchronizationContext Context => context;
        public static Exception Crash => crash;
        internal static int Generation => generation;
        public static int PendingWork => work;

        public static void Post(Action action)
        {
            lock (gate) { queue.Enqueue(action); Monitor.PulseAll(gate); }
        }

        public static void BeginWork() { lock (gate) { work++; } }
        public static void EndWork() { lock (gate) { if (work > 0) work--; Monitor.PulseAll(gate); } }

        public static void RecordCrash(Exception e)
        {
            if (e is System.Reflection.TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            lock (gate) { if (crash == null) crash = e; }
        }

        // Runs one queued action on the calling thread (the context installed); false when the queue is empty.
        public static bool RunOne()
        {
            Action next;
            lock (gate) { if (queue.Count == 0) return false; next = queue.Dequeue(); }
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try { next(); }
            catch (Exception e) { RecordCrash(e); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
            return true;
        }

        public static bool RunUntilIdle(TimeSpan max)
        {
            var end = DateTime.UtcNow + max;
            DateTime? idleSince = null;
            while (DateTime.UtcNow < end)
            {
                if (crash != null) return true;
                if (RunOne()) { idleSince = null; continue; }
                bool busy;
                lock (gate) busy = work > 0;
                if (busy) idleSince = null;
                else if (idleSince == null) idleSince = DateTime.UtcNow;
                else if (DateTime.UtcNow - idleSince.Value >= TimeSpan.FromMilliseconds(150)) return true;
                lock (gate) { if (queue.Count == 0) Monitor.Wait(gate, 10); }
            }
            return false;
        }

        public static void Reset()
        {
            lock (gate) { queue.Clear(); work = 0; crash = null; generation++; context = new QueueContext(generation); }
        }

        // Continuations of an app from before the last Reset (a previous run) are dropped, not run in the new one.
        sealed class QueueContext : SynchronizationContext
        {
            readonly int owner;
            public QueueContext(int generation) { owner = generation; }
            public override void Post(SendOrPostCallback d, object state) { if (owner == generation) MainThread.Post(() => d(state)); }
            /// <summary>
            /// Unlike the base SynchronizationContext, which runs d on the caller's thread, a Send
            /// from off the queue posts d and blocks until the queue runs it; an exception from d
            /// is rethrown to the caller.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Current == this) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    MainThread.Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                    done.Wait();
                    if (error != null) throw error;
                }
            }
            /// <summary>
            /// The same context comes back rather than a new one as in the base class, so a copy is
            /// dropped by Reset too.
            /// </summary>
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public enum DialogKind { Alert, Confirm, ActionSheet, Prompt, Scan }

    public sealed class Dialog
    {
        public DialogKind Kind;
        public string Title, Message, Cancel, Destruction, Placeholder;
        public List<string> Buttons = new List<string>();
        readonly TaskCompletionSource<string> answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        public Task<string> Result => answer.Task;
        public void Answer(string text)
        {
            Dialogs.Remove(this);
            answer.TrySetResult(text);
        }
        public override string ToString()
        {
            var parts = new List<string> { Kind.ToString() };
            if (!string.IsNullOrEmpty(Title)) parts.Add("\"" + Title + "\"");
            if (!string.IsNullOrEmpty(Message)) parts.Add(Message);
            if (Buttons.Count > 0) parts.Add("[" + string.Join(" | ", Buttons) + "]");
            if (Kind == DialogKind.ActionSheet && Cancel != null) parts.Add("cancel: " + Cancel);
            if (Destruction != null) parts.Add("destruction: " + Destruction);
            return string.Join(" ", parts);
        }
    }

    public static class Dialogs
    {
        static readonly List<Dialog> open = new List<Dialog>();
        public static string Loading { get; set; }
        public static Dialog Current { get { lock (open) return open.FirstOrDefault(); } }
        public static IReadOnlyList<Dialog> Open { get { lock (open) return open.ToList(); } }
        public static Task<string> Show(Dialog d)
        {
            lock (open) open.Add(d);
            return d.Result;
        }
        internal static void Remove(Dialog d) { lock (open) open.Remove(d); }
        public static void Reset() { lock (open) open.Clear(); Loading = null; }
    }

    public static class DeviceState
    {
        public static double? Latitude, Longitude;
        public static event Action<string> NfcTag;
        static DeviceState() { Reset(); }
        public static void RaiseNfc(string text) => NfcTag?.Invoke(text);
        public static void Reset()
        {
            Latitude = Longitude = null;
            NfcTag = null;
            var gps = Environment.GetEnvironmentVariable("ZALTALIA_GPS");
            if (string.IsNullOrWhiteSpace(gps)) return;
            var parts = gps.Split(',');
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var lat)
                && double.TryParse(parts[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var lon))
            { Latitude = lat; Longitude = lon; }
        }
    }
}
