using System;
using System.Threading;

namespace Common
{
    /// <summary>
    /// Runs callbacks on the UI thread whose context the program hands in at start; with none
    /// handed in, they run at once on the calling thread.
    /// </summary>
    public static class UIThread
    {
        private static SynchronizationContext context;

        public static void SetContext(SynchronizationContext uiContext)
        {
            context = uiContext;
        }

        public static void Post(Action action)
        {
            if (action == null)
            {
                return;
            }
            if (context == null)
            {
                action();
                return;
            }
            context.Post(state => action(), null);
        }
    }
}
