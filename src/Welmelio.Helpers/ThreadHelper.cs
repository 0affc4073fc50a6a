using System;
using System.ComponentModel;

namespace Welmelio.Helpers
{
    /// <summary>
    /// Runs event handlers on the thread they belong to and waits for them to finish.
    /// </summary>
    public static class ThreadHelper
    {
        /// <summary>
        /// Runs one handler and returns when it has run; a handler whose target needs invoking (a
        /// UI control) is run on that target's thread.
        /// </summary>
        public static void FireAndWait(EventHandler receiver, object sender, EventArgs e)
        {
            if (!InvokeOnTarget(receiver, sender, e))
            {
                receiver(sender, e);
            }
        }

        /// <summary>
        /// Runs one handler and returns when it has run; a handler whose target needs invoking (a
        /// UI control) is run on that target's thread.
        /// </summary>
        public static void FireAndWait<TEventArgs>(EventHandler<TEventArgs> receiver, object sender, TEventArgs e)
        {
            if (!InvokeOnTarget(receiver, sender, e))
            {
                receiver(sender, e);
            }
        }

        /// <summary>
        /// Invokes the handler through its target when the target asks for it; false when the
        /// handler is to be called directly.
        /// </summary>
        private static bool InvokeOnTarget(Delegate receiver, object sender, object e)
        {
            ISynchronizeInvoke target = receiver.Target as ISynchronizeInvoke;
            if (target == null || !target.InvokeRequired)
            {
                return false;
            }
            target.Invoke(receiver, new object[] { sender, e });
            return true;
        }
    }
}
