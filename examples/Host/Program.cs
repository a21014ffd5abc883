using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Host
{
    /// <summary>
    /// Plays the browser page: `Host case [input...]` runs the static method of that name in one of the
    /// Cases files, which creates the control as the page's object tag would, prints its events and drives it.
    /// </summary>
    static partial class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            MethodInfo run = args.Length == 0 ? null : typeof(Program).GetMethod(args[0],
                BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.IgnoreCase);
            if (run == null || run.Name == "Main")
            {
                Console.Error.WriteLine("usage: Host <case> [input...]");
                return 2;
            }
            string[] rest = new string[args.Length - 1];
            Array.Copy(args, 1, rest, 0, rest.Length);
            run.Invoke(null, new object[] { rest });
            return 0;
        }

        /// <summary>Prints one event line: name and arguments.</summary>
        internal static void Print(string name, params object[] values)
        {
            Console.WriteLine(name + (values.Length == 0 ? "" : " " + string.Join(" ", values)));
        }

        /// <summary>Puts the control in a form and runs the message loop until the form closes,
        /// or for HOST_SECONDS seconds when that is set (for unattended runs and screenshots). An exception thrown in the
        /// loop is printed as `Error <message>` and the window stays open, as a page reports the control's error.</summary>
        internal static void Show(Control control, Action whenShown)
        {
            Form form = new Form();
            form.Text = control.GetType().Name;
            form.ClientSize = new Size(800, 500);
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Shown += delegate { if (whenShown != null) whenShown(); };
            string seconds = Environment.GetEnvironmentVariable("HOST_SECONDS");
            if (!string.IsNullOrEmpty(seconds))
            {
                Timer timer = new Timer();
                timer.Interval = (int)(double.Parse(seconds, System.Globalization.CultureInfo.InvariantCulture) * 1000);
                timer.Tick += delegate { timer.Stop(); form.Close(); };
                timer.Start();
            }
            Application.ThreadException += delegate(object sender, System.Threading.ThreadExceptionEventArgs e) { Print("Error", e.Exception.Message); };
            Application.Run(form);
        }
    }
}
