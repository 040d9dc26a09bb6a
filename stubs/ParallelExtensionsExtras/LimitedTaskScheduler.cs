// Stand-in for ParallelExtensionsExtras (System.Threading.Tasks.Schedulers): task schedulers that run at most
// a given number of tasks at once on a target scheduler, taking queued tasks first-in first-out
// (QueuedTaskScheduler) or last-in first-out (StackedTaskScheduler).
using System.Collections.Generic;
using System.Linq;

namespace System.Threading.Tasks.Schedulers
{
    public abstract class LimitedTaskScheduler : TaskScheduler
    {
        private readonly TaskScheduler target;
        private readonly int maxConcurrency;
        private readonly LinkedList<Task> tasks = new LinkedList<Task>();
        private int running;
        [ThreadStatic] private static LimitedTaskScheduler draining;

        protected LimitedTaskScheduler(TaskScheduler targetScheduler, int maxConcurrencyLevel)
        {
            target = targetScheduler ?? throw new ArgumentNullException(nameof(targetScheduler));
            // A negative maxConcurrencyLevel falls back to the processor count here, where
            // ParallelExtensionsExtras' QueuedTaskScheduler throws ArgumentOutOfRangeException;
            // this stub also does not lower the level to the target scheduler's own
            // MaximumConcurrencyLevel.
            maxConcurrency = maxConcurrencyLevel > 0 ? maxConcurrencyLevel : Environment.ProcessorCount;
        }

        public override int MaximumConcurrencyLevel => maxConcurrency;

        protected abstract bool TakeLast { get; }

        protected override void QueueTask(Task task)
        {
            lock (tasks)
            {
                tasks.AddLast(task);
                if (running >= maxConcurrency) return;
                running++;
            }
            Task.Factory.StartNew(Drain, CancellationToken.None, TaskCreationOptions.None, target);
        }

        private void Drain()
        {
            draining = this;
            while (true)
            {
                Task next;
                lock (tasks)
                {
                    if (tasks.Count == 0) { running--; draining = null; return; }
                    next = TakeLast ? tasks.Last.Value : tasks.First.Value;
                    if (TakeLast) tasks.RemoveLast(); else tasks.RemoveFirst();
                }
                TryExecuteTask(next);
            }
        }

        /// <summary>Only a thread already running this scheduler's tasks runs one inline, so the limit holds.</summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (draining != this) return false;
            if (taskWasPreviouslyQueued)
            {
                lock (tasks) { if (!tasks.Remove(task)) return false; }
            }
            return TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (tasks) return tasks.ToArray();
        }
    }

    public class QueuedTaskScheduler : LimitedTaskScheduler
    {
        public QueuedTaskScheduler(TaskScheduler targetScheduler, int maxConcurrencyLevel) : base(targetScheduler, maxConcurrencyLevel) { }
        protected override bool TakeLast => false;
    }

    public class StackedTaskScheduler : LimitedTaskScheduler
    {
        public StackedTaskScheduler(TaskScheduler targetScheduler, int maxConcurrencyLevel) : base(targetScheduler, maxConcurrencyLevel) { }
        protected override bool TakeLast => true;
    }
}
