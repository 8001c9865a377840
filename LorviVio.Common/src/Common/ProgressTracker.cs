/*
 * Reports a loop's progress to an IProgress object at intervals instead of on every item. The
 * caller gives a step percentage and an item total, then calls Increment once per item. Exceptions
 * from the proxy are swallowed.
 */
using System;
using System.Threading;

namespace LorviVio.Common
{
    public class ProgressTracker
    {
        IProgress proxy;
        int count;
        int step;
        int total;

        public int Total
        {
            get { return total; }
            set { total = value; step = (total * step) / 100; }
        }


        public ProgressTracker(IProgress obj, int stepPercent)
        {
            // Create progress and monitor the progress
            proxy = obj;
            count = 0;
            total = 0;
            step = stepPercent;
        }

        public ProgressTracker(IProgress obj, int stepPercent, int totalItems) : this(obj, stepPercent)
        {
            total = totalItems;
            // Turns the percentage into an item count. For example, 10 percent of 200 items gives
            // a step of 20. If total times percent is under 100, the step is 0 and Increment does
            // nothing.
            step = (total * stepPercent) / 100;
        }

        public void Increment()
        {
            if (step > 0 && total > 0)
            {
                // Reports at counts 0, step, 2×step and so on. With a total of 200 and a step of
                // 20, the proxy sees 0, 10, 20 percent.
                if ((count % step) == 0)
                    try
                    {
                        proxy.UpdateProgress((count * 100) / total);
                        Thread.Sleep(10);   // Tiny slow down to update forms
                    }
                    catch (Exception) { }
                count++;
            }
        }

        public void PostError(string msg)
        {
            try { proxy.UpdateProgress(0, msg); }
            catch (Exception) { }
        }

        public void PostMessage(string msg)
        {
            try { proxy.UpdateProgress(total > 0 ? (count * 100) / total : 0, msg); }
            catch (Exception) { }
        }
    }
}
