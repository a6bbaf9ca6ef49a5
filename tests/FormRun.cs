/*
 * Builds the application form from command-line arguments, shows it and runs its message loop with
 * DoEvents on the test's own thread. A WinForms timer finds modal dialogs, records their captions
 * and closes them. Private fields and methods are reached by name through reflection. Each action
 * (click, system command, Dispose) pumps afterwards, so the handlers it queued have run before the
 * test asserts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The form as Program builds it from a command line, shown and pumped on the test's thread.
    /// Modal dialogs that it opens are answered with Answer and their captions recorded.
    /// </summary>
    sealed class FormRun : IDisposable
    {
        /// <summary>
        /// Created by Program.CreateForm in the constructor; every other member works on this one
        /// instance.
        /// </summary>
        public readonly global::TelvoFen.TelvoFen Form;
        /// <summary>
        /// Read at each tick, so a test can change it between dialogs; the default No declines
        /// whatever a dialog asks.
        /// </summary>
        public DialogResult Answer = DialogResult.No;
        public readonly List<string> Dialogs = new List<string>();
        readonly System.Windows.Forms.Timer m_dialogCloser = new System.Windows.Forms.Timer();

        public FormRun(params string[] args)
        {
            Form = global::TelvoFen.Program.CreateForm(args);
            m_dialogCloser.Interval = 100;
            m_dialogCloser.Tick += (sender, e) =>
            {
                // The timer only ticks while messages are pumped, which includes the loop a modal
                // dialog runs itself. ToArray takes a snapshot so closing dialogs cannot change
                // OpenForms during the loop.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != Form && f.Modal).ToArray())
                {
                    Dialogs.Add(dialog.Text);
                    // Setting DialogResult on a modal form ends its ShowDialog with this value.
                    dialog.DialogResult = Answer;
                }
            };
            m_dialogCloser.Start();
            Form.Show();
            // Lets the form's load and startup handlers run before the constructor returns.
            Pump(300);
        }

        public T Get<T>(string name)
        {
            // GetField returns null for an unknown name, so a misspelled field fails here; T must
            // match the field's type, a bool field unboxing to bool.
            return (T)typeof(global::TelvoFen.TelvoFen).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
        }

        public object Call(string name, params object[] args)
        {
            // Returns the method's result boxed, or null for a void method; an overloaded name
            // makes GetMethod throw.
            return typeof(global::TelvoFen.TelvoFen).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Form, args);
        }

        public void Click(string button)
        {
            Get<Button>(button).PerformClick();
            Pump(100);
        }

        public void SysCommand(int id)
        {
            // WM_SYSCOMMAND with the command id in wParam; the protected WndProc is then called
            // directly through reflection, so the form handles the command as if it came from its
            // system menu.
            Message m = Message.Create(Form.Handle, (int)WindowMessages.wmSysCommand, (IntPtr)id, IntPtr.Zero);
            Call("WndProc", m);
            Pump(100);
        }

        [DllImport("libwinstub.so")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("libwinstub.so")]
        static extern int CheckMenuItem(IntPtr hMenu, int id, int check);

        /// <summary>
        /// Checks (8) or unchecks (0) a system menu item, returning its previous state, or -1 when
        /// the menu has no such item.
        /// </summary>
        public int CheckMenuItem(int id, int check)
        {
            return CheckMenuItem(GetSystemMenu(Form.Handle, false), id, check);
        }

        public string Status { get { return Get<StatusStrip>("statusStrip").Items[0].Text; } }

        public bool[] Checks
        {
            get
            {
                CheckedListBox list = Get<CheckedListBox>("checkedListBox");
                // One entry per list item in list order, so tests compare whole arrays such as {
                // true, false, true, false }.
                return Enumerable.Range(0, list.Items.Count).Select(list.GetItemChecked).ToArray();
            }
        }

        /// <summary>
        /// Pumps messages until the condition holds or the time runs out.
        /// </summary>
        public bool WaitFor(Func<bool> condition, int seconds = 120)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is tested before any pumping, so one that already holds returns true
            // at once; the timeout is checked only after a failed test.
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    return false;
                Pump(50);
            }
            return true;
        }

        public void Pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // do-while runs at least once, so even Pump(0) handles pending messages; the 10 ms
            // sleep keeps the loop from spinning.
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            } while (watch.ElapsedMilliseconds < milliseconds);
        }

        public void Dispose()
        {
            // A test may already have closed the form; the pump then lets closing handlers run,
            // including those whose saved settings tests check after the using block.
            if (!Form.IsDisposed)
                Form.Close();
            Pump(100);
            // Disposed last, so dialogs raised while closing are still answered.
            m_dialogCloser.Dispose();
        }
    }
}
