using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PvGUIDotNet.Tests
{
    /// <summary>Drives forms as a user would: waits for them, finds their controls, answers dialogs.</summary>
    internal static class Ui
    {
        public static T Find<T>(Control aRoot, string aName) where T : Control
        {
            return (T)aRoot.Controls.Find(aName, true).Single();
        }

        /// <summary>Pumps messages until the condition holds; false when it never did within the time.</summary>
        public static bool WaitFor(Func<bool> aCondition, int aMilliseconds = 8000)
        {
            var watch = Stopwatch.StartNew();
            while (!aCondition())
            {
                if (watch.ElapsedMilliseconds > aMilliseconds)
                {
                    return false;
                }
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        public static void Pump(int aMilliseconds)
        {
            WaitFor(() => false, aMilliseconds);
        }

        /// <summary>Calls a control's protected On... event raiser, as the user's action would.</summary>
        public static void Raise(Control aControl, string aMethod, EventArgs aArgs = null)
        {
            typeof(Control).GetMethod(aMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(aControl, new object[] { aArgs ?? EventArgs.Empty });
        }

        /// <summary>
        /// Runs the action; each form it opens (nested ones too) goes to aOnForm, except message
        /// boxes, which are closed and whose texts are returned. A failure in aOnForm closes that
        /// form and is thrown once the action returns.
        /// </summary>
        public static List<string> Run(Action aAction, Action<Form> aOnForm = null)
        {
            var messages = new List<string>();
            var seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            Exception failure = null;
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !seen.Contains(f)).ToList())
                {
                    seen.Add(form);
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null)
                    {
                        messages.Add((string)text.GetValue(form));
                        form.Close();
                        continue;
                    }
                    // Posted, so that this tick returns and the timer goes on serving the dialogs
                    // that the step opens.
                    form.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            aOnForm?.Invoke(form);
                        }
                        catch (Exception ex)
                        {
                            failure = failure ?? ex;
                            form.Close();
                        }
                    }));
                }
            };
            timer.Start();
            try
            {
                aAction();
            }
            finally
            {
                timer.Dispose();
            }
            if (failure != null)
            {
                throw new Exception("A dialog step failed", failure);
            }
            return messages;
        }
    }
}
