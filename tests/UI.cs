using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs a control in a shown Form, as the page would host it (under Xvfb).</summary>
    static class UI
    {
        public static Form Show(Control control)
        {
            Form form = new Form();
            form.ClientSize = new System.Drawing.Size(800, 500);
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            Pump();
            return form;
        }

        /// <summary>Posts a message to the window through the application's message loop, as the window system
        /// delivers the user's input.</summary>
        public static void Post(IntPtr window, int message, int wParam = 0, int lParam = 0)
        {
            MethodInfo post = Array.Find(typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethods(BindingFlags.NonPublic | BindingFlags.Static),
                m => m.Name == "PostMessage" && m.GetParameters().Length == 4);
            post.Invoke(null, new object[] { window, Enum.ToObject(post.GetParameters()[1].ParameterType, message), (IntPtr)wParam, (IntPtr)lParam });
        }

        /// <summary>Lets queued messages run until the condition holds (or ten seconds pass); whether it holds.</summary>
        public static bool PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            bool ok;
            do { Pump(20); ok = done(); } while (!ok && DateTime.Now < end);
            return ok;
        }

        /// <summary>Lets queued messages run.</summary>
        public static void Pump(int milliseconds = 50)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            do { Application.DoEvents(); Thread.Sleep(5); } while (DateTime.Now < end);
        }
    }
}
