using System.Threading;
using System.Windows.Forms;

namespace Startup.Guard
{
    /// <summary>
    /// The presenter schedules its continuations on the current synchronization context, so the UI
    /// thread that builds a document must have the Windows Forms one.
    /// </summary>
    internal static class StartupGuard
    {
        public static void EnsureWorkerStarted()
        {
            if (!(SynchronizationContext.Current is WindowsFormsSynchronizationContext))
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }
    }
}
