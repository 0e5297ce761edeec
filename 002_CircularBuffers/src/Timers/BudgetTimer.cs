/*
 * Tracks a millisecond time budget against a stopwatch and reports the time left, where -1 means
 * no limit and 0 means the budget is used up.
 */
using System.Diagnostics;

namespace Timers
{
    internal sealed class BudgetTimer
    {
        private Stopwatch stopwatch;
        private int budget;

        public BudgetTimer(int milliseconds)
        {
            stopwatch = new Stopwatch();
            SetBudget(milliseconds);
        }

        public int GetBudget()
        {
            return budget;
        }

        public void SetBudget(int milliseconds)
        {
            stopwatch.Reset();
            // A negative budget is stored as -1, meaning no limit; zero leaves the stopwatch
            // stopped, so RemainingTime reports 0 at once.
            if (milliseconds < 0)
            {
                budget = -1;
            }
            else
            {
                budget = milliseconds;
                if (milliseconds > 0)
                {
                    stopwatch.Start();
                }
            }
        }

        public int RemainingTime()
        {
            if (budget < 0)
            {
                return -1;
            }
            long elapsed = stopwatch.ElapsedMilliseconds;
            // Example: with a budget of 500 and 620 elapsed, the result is 0 rather than -120,
            // which keeps -1 for no limit.
            if (elapsed >= budget)
            {
                return 0;
            }
            return (int)(budget - elapsed);
        }

        public bool IsExpired()
        {
            return RemainingTime() == 0;
        }

        public void RestartTimer()
        {
            // Zero and negative budgets have no running stopwatch to restart.
            if (budget > 0)
            {
                stopwatch.Reset();
                stopwatch.Start();
            }
        }
    }
}
