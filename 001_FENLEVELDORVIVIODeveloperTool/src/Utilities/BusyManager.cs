using System;
using System.Windows.Input;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Utilities
{
    /// <summary>
    /// Encapsulates busy state and a means to set it. Implements a counter for tracking
    /// multiple busy spans using an internal counter to ensure that start/stop pairs
    /// are matched properly.
    /// </summary>
    class BusyManager
    {
        /// <summary>
        /// Performs the specified action in a busy state.
        /// </summary>
        /// <param name="op">delegate to perform.</param>

        public void Run(Action op)
        {
            // finally always decrements the count, even when op throws, so the wait cursor does
            // not stay set.
            SetBusy(true);
            try
            {
                op();
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>
        /// Performs the specified function in a busy state.
        /// </summary>
        /// <typeparam name="T">return type.</typeparam>
        /// <param name="op">delegate to perform.</param>
        /// <returns>result of delegate.</returns>
        public T Run<T>(Func<T> op)
        {
            SetBusy(true);
            try
            {
                return op();
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>
        /// Adjusts busy state.
        /// </summary>
        /// <param name="busy">state; true to increment busy counter, false to decrement.</param>

        private void SetBusy(bool busy)
        {
            bool oldWaiting = m_busyCount > 0;
            App.UpdateProgressBar(-1);

            if (busy)
                m_busyCount++;
            else
                m_busyCount--;

            bool newWaiting = m_busyCount > 0;

            if (oldWaiting != newWaiting)
            {
                Mouse.OverrideCursor = newWaiting ? Cursors.Wait : null;
                if (!newWaiting)
                    App.UpdateProgressBar(0);
            }
        }

        private int m_busyCount;
    }
}
