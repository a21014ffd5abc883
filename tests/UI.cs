using System;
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

        /// <summary>Lets queued messages run.</summary>
        public static void Pump(int milliseconds = 50)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            do { Application.DoEvents(); Thread.Sleep(5); } while (DateTime.Now < end);
        }
    }
}
