using System.Diagnostics;

namespace Timers
{
    /// <summary>
    /// Tracks a millisecond budget. Negative means unlimited and is stored as -1. Zero is expired
    /// from the start.
    /// </summary>
    internal sealed class BudgetTimer
    {
        private Stopwatch stopwatch;
        private int budget;

        public BudgetTimer(int d)
        {
            stopwatch = new Stopwatch();
            SetBudget(d);
        }

        public int GetBudget()
        {
            return budget;
        }

        public void SetBudget(int d)
        {
            stopwatch.Reset();
            if (d < 0)
            {
                budget = -1;
            }
            else
            {
                budget = d;
                // A zero budget leaves the stopwatch reset and stopped, so elapsed stays 0 and
                // RemainingTime returns 0 at once.
                if (d > 0)
                {
                    stopwatch.Start();
                }
            }
        }

        public int RemainingTime()
        {
            bool unlimited = budget < 0;
            if (unlimited)
            {
                return -1;
            }
            long elapsed = stopwatch.ElapsedMilliseconds;
            bool expired = elapsed >= budget;
            if (expired)
            {
                return 0;
            }
            // Elapsed is below the budget here, so the result fits in an int. For example, budget
            // 500 and elapsed 120 gives 380.
            return (int)((long)budget - elapsed);
        }

        public bool IsExpired()
        {
            return RemainingTime() == 0;
        }

        public void RestartTimer()
        {
            // Only a positive budget restarts the stopwatch. Unlimited or zero budgets keep their
            // state.
            bool running = budget > 0;
            if (running)
            {
                stopwatch.Reset();
                stopwatch.Start();
            }
        }
    }
}
