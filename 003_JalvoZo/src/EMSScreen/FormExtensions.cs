/*
 * Runs a Windows Forms form on a new thread hosting its own message loop, apart from the caller's
 * UI thread.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace EMSScreen
{
    internal static class FormExtensions
    {
        private static void ApplicationRunProc(object state)
        {
            Application.Run(state as Form);
        }

        public static void RunInNewThread(this Form form, bool isBackground, System.Threading.ThreadPriority priority)
        {
            if (form == null)
                throw new ArgumentNullException("form");
            if (form.IsHandleCreated)
                throw new InvalidOperationException("Form is already running.");
            var thread = new Thread(new ParameterizedThreadStart(ApplicationRunProc));
            // Windows Forms needs a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = isBackground;
            thread.Priority = priority;
            // The form arrives as thread state; Application.Run loops there until it closes.
            thread.Start(form);
        }
}
}
