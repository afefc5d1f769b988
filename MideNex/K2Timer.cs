using System;
using System.Timers;

namespace MideNex
{
    /// <summary>
    /// Timer which keeps track of its next due time.
    /// </summary>
    public class K2Timer : Timer
    {
        /// <summary>
        /// The next run due date time.
        /// </summary>
        private DateTime m_dueTime;
        /// <summary>
        /// Initialization.
        /// </summary>
        public K2Timer()
        {
            // The handler refreshes the due time on every elapse, so NextRun and TimeLeft follow
            // periodic runs.
            this.Elapsed += new ElapsedEventHandler(ElapsedAction);
        }
        protected new void Dispose()
        {
            // A new delegate instance still unsubscribes, because delegate equality compares
            // target and method. This method hides Timer.Dispose, so a call through a Timer
            // reference skips it.
            this.Elapsed -= new ElapsedEventHandler(ElapsedAction);

            base.Dispose();
        }
        /// <summary>
        /// The approximate time left so to run the timer time.
        /// </summary>
        public double TimeLeft { get { return (m_dueTime - DateTime.Now).TotalMilliseconds; } }
        /// <summary>
        /// The next run time.
        /// </summary>
        public DateTime NextRun { get { return m_dueTime; } }
        /// <summary>
        /// Overrides the start method in order to save also the next due time.
        /// </summary>
        public new void Start()
        {
            // Start is hidden, not overridden. Starting through a Timer reference or via Enabled
            // leaves the due time stale. The due time uses the local clock.
            m_dueTime = DateTime.Now.AddMilliseconds(this.Interval);

            base.Start();
        }
        /// <summary>
        /// Updates the next due time when the timer elapses.
        /// </summary>
        private void ElapsedAction(object sender, ElapsedEventArgs e)
        {
            /* Do this only if reset the timer mechanism for periodic execution. The initial timer elapsed is discarded. */
            if (this.AutoReset) m_dueTime = DateTime.Now.AddMilliseconds(this.Interval);
        }
    }
}
