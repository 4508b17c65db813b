using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace LansaRio.Tests
{
    /// <summary>
    /// A thread with a Windows Forms message loop for a test's windows. Message boxes shown on it
    /// are answered as a user would: the texts are kept in Messages, and each box gets the next
    /// of Answers, else Yes or OK.
    /// </summary>
    public sealed class UiThread : IDisposable
    {
        public readonly List<string> Messages = new List<string>();
        public readonly Queue<DialogResult> Answers = new Queue<DialogResult>();
        private readonly Thread thread;
        private readonly ManualResetEvent ready = new ManualResetEvent(false);
        private Control marshal;

        public UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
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
            try
            {
                marshal.BeginInvoke((MethodInvoker)Application.ExitThread);
            }
            catch (InvalidOperationException)
            {
            }
            thread.Join(10000);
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
            Application.Run();
        }

        private void AnswerMessageBoxes()
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
            {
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
