using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace LansaRio.Tests
{
    /// <summary>
    /// The thread with a Windows Forms message loop for the tests' windows: one for the process,
    /// as in the program, since Mono posts every worker's completion to the first such thread.
    /// A test borrows it with Begin and gives it back with Dispose, which closes the test's
    /// windows. Message boxes shown on it are answered as a user would: the texts are kept in
    /// Messages, and each box gets the next of Answers, else Yes or OK.
    /// </summary>
    public sealed class UiThread : IDisposable
    {
        public readonly List<string> Messages = new List<string>();
        public readonly Queue<DialogResult> Answers = new Queue<DialogResult>();
        private static readonly object sharing = new object();
        private static UiThread shared;
        private readonly HashSet<Form> answered = new HashSet<Form>();
        private readonly ManualResetEvent ready = new ManualResetEvent(false);
        private readonly Thread thread;
        private Control marshal;
        private bool ending;

        private UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
        }

        public static UiThread Begin()
        {
            // Made here rather than by a static initializer, whose lock the thread would wait on.
            lock (sharing)
            {
                shared = shared ?? new UiThread();
            }
            shared.Messages.Clear();
            shared.Answers.Clear();
            return shared;
        }

        /// <summary>
        /// Ends the loop and its thread, which Mono cannot abort safely when it unloads the
        /// tests' domain.
        /// </summary>
        public sealed class Ending : IDisposable
        {
            public void Dispose()
            {
                lock (sharing)
                {
                    if (shared != null)
                    {
                        shared.Run(() =>
                        {
                            shared.ending = true;
                            Application.ExitThread();
                        });
                        shared.thread.Join(TimeSpan.FromSeconds(30));
                        shared = null;
                    }
                }
            }
        }

        public T Run<T>(Func<T> work)
        {
            return (T)marshal.Invoke(work);
        }

        public void Run(Action work)
        {
            marshal.Invoke(work);
        }

        /// <summary>
        /// Waits, with the loop running, until the condition holds on the UI thread.
        /// </summary>
        public void WaitFor(Func<bool> condition, int seconds = 120)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!Run(condition))
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("The window did not reach the state awaited.");
                }
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            Run(() =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Closed as the user closes it, which stops the program's background checks
                    // from updating the window; a window that refuses is disposed.
                    form.Close();
                    if (!form.IsDisposed)
                    {
                        form.Dispose();
                    }
                }
            });
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            marshal = new Control();
            marshal.CreateControl();
            IntPtr handle = marshal.Handle;
            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 200 };
            answer.Tick += (sender, e) => AnswerMessageBoxes();
            answer.Start();
            ready.Set();
            // The program's Application.Exit ends a loop; the thread goes on with the next test.
            while (!ending)
            {
                Application.Run();
            }
            answer.Dispose();
            marshal.Dispose();
        }

        private void AnswerMessageBoxes()
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
            {
                if (!answered.Add(box))
                {
                    continue;
                }
                Button[] buttons = (Button[])box.GetType().GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                lock (Messages)
                {
                    Messages.Add(text);
                }
                DialogResult wanted = Answers.Count > 0 ? Answers.Dequeue() : DialogResult.Yes;
                Button button = buttons.Where(b => b != null).FirstOrDefault(b => b.DialogResult == wanted) ?? buttons.First(b => b != null);
                button.PerformClick();
            }
        }
    }
}
