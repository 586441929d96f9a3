using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace RallaRix.Tests
{
    /// <summary>Answers the modal dialogs a test opens, as a user would.</summary>
    public sealed class DialogAnswerer : IDisposable
    {
        readonly Timer timer = new Timer { Interval = 50 };
        readonly Func<string, DialogResult?> decide;
        readonly Action<Form> prepare;

        /// <summary>What each answered dialog said: its message (message boxes) or its caption.</summary>
        public readonly List<string> Seen = new List<string>();

        public DialogAnswerer(Func<string, DialogResult?> decide, Action<Form> prepare)
        {
            this.decide = decide;
            this.prepare = prepare;
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
                {
                    string text = TestSupport.DialogText(form);
                    DialogResult? answer = decide(text);
                    if (answer == null) continue;
                    Seen.Add(text);
                    prepare?.Invoke(form);
                    // Mono's file dialogs give OK (and take the FileName set before they opened) only through their own button.
                    if (answer == DialogResult.OK && form.GetType().DeclaringType == typeof(CommonDialog) && form.AcceptButton is Button accept)
                        accept.PerformClick();
                    else
                        form.DialogResult = answer.Value;
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }

    public static class TestSupport
    {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>Points the application-data folders at a new empty folder and returns it.</summary>
        public static string NewAppData()
        {
            string path = Path.Combine(Path.GetTempPath(), "rallarix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", path);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", path);
            Environment.SetEnvironmentVariable("LOCALAPPDATA", path);
            return path;
        }

        /// <summary>
        /// Builds the main window as Program.Main does, in a new application-data folder, answering
        /// the licence message that the start shows (the dongle stand-in always refuses).
        /// </summary>
        public static global::RallaRix.RallaRix NewForm()
        {
            NewAppData();
            using (AnswerAll(DialogResult.OK))
            {
                var form = new global::RallaRix.RallaRix();
                form.Show();
                Application.DoEvents();
                return form;
            }
        }

        /// <summary>The helper the form makes for a type, as ConnectEcu and UpdateButtonStates make it.</summary>
        public static global::RallaRix.ECUHelper CreateEcuHelper(global::RallaRix.RallaRix form, global::RallaRix.ECUHelper.ECUType type)
        {
            return (global::RallaRix.ECUHelper)Call(form, "CreateEcuHelper", type);
        }

        /// <summary>Answers every modal dialog for which decide gives a result; prepare runs on the dialog first.</summary>
        public static DialogAnswerer Answer(Func<string, DialogResult?> decide, Action<Form> prepare = null)
        {
            return new DialogAnswerer(decide, prepare);
        }

        /// <summary>Answers every modal dialog with the same result.</summary>
        public static DialogAnswerer AnswerAll(DialogResult result)
        {
            return new DialogAnswerer(text => result, null);
        }

        /// <summary>A message box's message, else the form's caption.</summary>
        public static string DialogText(Form form)
        {
            FieldInfo field = form.GetType().GetField("msgbox_text", All);
            return field != null ? (string)field.GetValue(form) : form.Text;
        }

        /// <summary>Runs the UI thread's messages until the condition holds or the time is up.</summary>
        public static bool PumpUntil(Func<bool> condition, int timeoutMs = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        public static object Call(object target, string method, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            MethodInfo info = type.GetMethods(All).First(m => m.Name == method && m.GetParameters().Length == args.Length);
            try
            {
                return info.Invoke(target is Type ? null : target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public static T Get<T>(object target, string field)
        {
            Type type = target as Type ?? target.GetType();
            return (T)type.GetField(field, All).GetValue(target is Type ? null : target);
        }

        public static void Set(object target, string field, object value)
        {
            Type type = target as Type ?? target.GetType();
            type.GetField(field, All).SetValue(target is Type ? null : target, value);
        }
    }
}
