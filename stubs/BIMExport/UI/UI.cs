// Replacement of LORVILOR's BIMExport library (small working replacement): progress window (plain WinForms) and foreign-window owner wrapper.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using BIMExport.Common;

namespace BIMExport.UI
{
    // A window of another application (the Grasshopper editor), used as owner.
    public class ExternalApplicationWindow : IWin32Window
    {
        public ExternalApplicationWindow(IntPtr hwnd)
        {
            Handle = hwnd;
        }

        public IntPtr Handle { get; }
    }

    // Modeless progress window with a message and a Cancel button, run on its own UI thread.
    // CancelClicked is typed as WPF's RoutedEventHandler (the plug-in's handlers take RoutedEventArgs) but is
    // stored in a plain Delegate field, so this class loads where WPF does not run (Mono).
    public static class OperationProgressWindow
    {
        private static readonly object s_lock = new object();
        private static Delegate s_cancelClicked;
        private static Form s_form;
        private static Label s_label;
        private static string s_message = "";

        public static event System.Windows.RoutedEventHandler CancelClicked
        {
            add
            {
                lock (s_lock)
                {
                    s_cancelClicked = Delegate.Combine(s_cancelClicked, value);
                }
            }
            remove
            {
                lock (s_lock)
                {
                    s_cancelClicked = Delegate.Remove(s_cancelClicked, value);
                }
            }
        }

        private static bool canShow()
        {
            if (GlobalHelpers.isQArun())
            {
                return false;
            }
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            return windows || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));
        }

        public static void showThreaded(ExternalApplicationWindow owner, bool topMost = false, bool showCancel = false, bool centre = false)
        {
            lock (s_lock)
            {
                if (s_form != null || !canShow())
                {
                    return;
                }
                var ready = new ManualResetEvent(false);
                var thread = new Thread(() =>
                {
                    try
                    {
                        run(ready, topMost, showCancel, centre);
                    }
                    catch (Exception)
                    {
                        // no usable display: the operation goes on without the window
                    }
                    lock (s_lock)
                    {
                        s_form = null;
                        s_label = null;
                    }
                    ready.Set();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                ready.WaitOne(5000);
            }
        }

        private static void run(ManualResetEvent ready, bool topMost, bool showCancel, bool centre)
        {
            var form = new Form
            {
                Text = "LORVILOR",
                FormBorderStyle = FormBorderStyle.FixedDialog,
                ClientSize = new Size(360, 90),
                TopMost = topMost,
                ShowInTaskbar = false,
                StartPosition = centre ? FormStartPosition.CenterScreen : FormStartPosition.WindowsDefaultLocation
            };
            var label = new Label { Text = s_message, Location = new Point(12, 12), Size = new Size(336, 36) };
            var button = new Button { Text = "Cancel", Location = new Point(273, 56), Visible = showCancel };
            button.Click += (s, e) => raiseCancel(s);
            form.Controls.Add(label);
            form.Controls.Add(button);
            form.Shown += (s, e) => ready.Set();
            s_label = label;
            s_form = form;
            Application.Run(form);
        }

        // Separate method: only it touches a WPF type, and only when Cancel is clicked.
        private static void raiseCancel(object sender)
        {
            (s_cancelClicked as System.Windows.RoutedEventHandler)?.Invoke(sender, new System.Windows.RoutedEventArgs());
        }

        public static void setMessage(object sender, string message)
        {
            s_message = message ?? "";
            onFormThread(() => s_label.Text = s_message);
        }

        public static void setMessage(object sender, CurrentOperationChangedEventArgs e)
        {
            setMessage(sender, e.currentOperation);
        }

        public static void close()
        {
            onFormThread(() => s_form.Close());
        }

        private static void onFormThread(Action action)
        {
            lock (s_lock)
            {
                if (s_form != null && s_form.IsHandleCreated)
                {
                    s_form.BeginInvoke(action);
                }
            }
        }
    }
}
