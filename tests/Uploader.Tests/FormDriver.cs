using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Uploader.Tests
{
    /// <summary>
    /// Runs Form1 on a UI thread, as the program does, closing each message box it shows.
    /// </summary>
    static class FormDriver
    {
        /// <summary>
        /// Every form runs on this one thread: Mono's Windows Forms hands the awaits of every form
        /// back to the first thread that made a control.
        /// </summary>
        static readonly BlockingCollection<Action> jobs = new BlockingCollection<Action>();

        static FormDriver()
        {
            var thread = new Thread(() =>
            {
                foreach (var job in jobs.GetConsumingEnumerable())
                    job();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static T Get<T>(Form1 form, string name)
        {
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Shows the form, runs act once it is shown, and closes it when until holds for the message
        /// texts seen so far. Returns those texts.
        /// </summary>
        public static List<string> Run(Action<Form1> act, Func<List<string>, bool> until, Action<Form1> check = null)
        {
            var messages = new List<string>();
            Exception error = null;
            var finished = new ManualResetEventSlim();
            jobs.Add(() =>
            {
                try
                {
                    var form = new Form1();
                    bool shown = false, acted = false;
                    var timer = new System.Windows.Forms.Timer { Interval = 100 };
                    form.Shown += (s, e) => shown = true;
                    ThreadExceptionEventHandler failed = (s, e) => { error = e.Exception; form.Close(); };
                    Application.ThreadException += failed;
                    timer.Tick += (s, e) =>
                    {
                        var boxes = Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList();
                        foreach (Form box in boxes)
                        {
                            messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                            box.Close();
                        }
                        if (!shown || boxes.Count > 0)
                            return;
                        if (!acted)
                        {
                            acted = true;
                            // Not from inside Tick: a message box that act shows must see the next ticks.
                            form.BeginInvoke(act, form);
                        }
                        else if (until(messages))
                        {
                            timer.Stop();
                            check?.Invoke(form);
                            form.Close();
                        }
                    };
                    timer.Start();
                    Application.Run(form);
                    timer.Dispose();
                    Application.ThreadException -= failed;
                }
                catch (Exception e)
                {
                    error = e;
                }
                finished.Set();
            });
            if (!finished.Wait(TimeSpan.FromMinutes(2)))
                throw new TimeoutException("the form did not finish; messages: " + string.Join(" | ", messages));
            if (error != null)
                throw new Exception("the form failed", error);
            return messages;
        }
    }
}
