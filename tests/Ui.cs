using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using HighSpeedDataAnalyzer;

namespace ECHO.Tests
{
    /// <summary>
    /// One UI thread for the whole run, set up as src/Program.cs sets it up, with helpers that
    /// reach the form's private members and answer its modal dialogs as a user would.
    /// </summary>
    static class Ui
    {
        private static readonly Form host = StartUiThread();

        private static Form StartUiThread()
        {
            var ready = new ManualResetEvent(false);
            Form form = null;
            var thread = new Thread(() =>
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                form = new Form();
                IntPtr handle = form.Handle;
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return form;
        }

        public static T Run<T>(Func<T> function) => (T)host.Invoke(function);

        public static void Run(Action action) => host.Invoke(action);

        public static EchoForm ShowMainForm() => Run(() =>
        {
            var form = new EchoForm();
            form.Show();
            return form;
        });

        /// <summary>
        /// Closing runs the form's own FormClosing handler, which ends the reader and scope threads.
        /// </summary>
        public static void Close(Form form) => Run(() => form.Close());

        public static T Get<T>(object target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);

        public static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(target, value);

        /// <summary>
        /// Calls a private event handler of the target on the UI thread, as a click would.
        /// </summary>
        public static void Click(object target, string handler) => Run(() =>
            target.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { null, EventArgs.Empty }));

        /// <summary>
        /// Puts the test thread, the UI thread and the threads started later under the culture
        /// named, until disposed.
        /// </summary>
        public static IDisposable Culture(string name) => new CultureScope(CultureInfo.GetCultureInfo(name));

        private sealed class CultureScope : IDisposable
        {
            private readonly CultureInfo before = CultureInfo.CurrentCulture;

            public CultureScope(CultureInfo culture) => Use(culture, culture);

            public void Dispose() => Use(before, null);

            private static void Use(CultureInfo culture, CultureInfo forNewThreads)
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Run(() => Thread.CurrentThread.CurrentCulture = culture);
                CultureInfo.DefaultThreadCurrentCulture = forNewThreads;
            }
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 15000)
        {
            var deadline = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < deadline)
            {
                if (Run(condition))
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        public static string LastStatus(EchoForm form) => Run(() => Get<ListBox>(form, "statusListBox").Items.Cast<string>().Last());

        /// <summary>
        /// Waits for a line of the form's status list that holds text, and fails with the list.
        /// </summary>
        public static void AssertStatus(EchoForm form, string text)
        {
            Func<string[]> items = () => Get<ListBox>(form, "statusListBox").Items.Cast<string>().ToArray();
            Xunit.Assert.True(WaitFor(() => items().Any(item => item.Contains(text))), string.Join("\n", Run(items)));
        }

        /// <summary>
        /// Waits on a worker thread for the next modal dialog (a message box or a file dialog), or
        /// the next one with the caption given,
        /// records its caption and message, then presses the button named answer; text given as
        /// fileName is typed into its file name or text box first. The function returned gives
        /// that text once the dialog has been answered.
        /// </summary>
        public static Func<string> AnswerDialog(string answer, string fileName = null, string caption = null)
        {
            string dialogText = null;
            var thread = new Thread(() =>
            {
                var deadline = DateTime.Now.AddSeconds(20);
                while (dialogText == null && DateTime.Now < deadline)
                {
                    Thread.Sleep(200);
                    Form dialog = Run(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && (caption == null || f.Text == caption)));
                    if (dialog == null)
                    {
                        continue;
                    }
                    dialog.Invoke(new Action(() =>
                    {
                        var controls = Descendants(dialog).ToList();
                        if (fileName != null)
                        {
                            controls.Where(c => c is TextBox || c is ComboBox box && box.DropDownStyle == ComboBoxStyle.DropDown).First().Text = fileName;
                        }
                        FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        string text = dialog.Text + ": " + message?.GetValue(dialog);
                        controls.OfType<Button>().First(b => b.Text.Replace("&", "") == answer).PerformClick();
                        dialogText = text;
                    }));
                }
            }) { IsBackground = true };
            thread.Start();
            return () =>
            {
                thread.Join(25000);
                return dialogText;
            };
        }

        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                {
                    yield return grandChild;
                }
            }
        }
    }
}
