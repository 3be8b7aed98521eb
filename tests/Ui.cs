using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace EasySign.Tests
{
    /// <summary>
    /// Runs the program's own code on a UI thread and answers the windows it opens the way a user
    /// would: every form that becomes visible is handed once to the answer callback.
    /// </summary>
    public static class Ui
    {
        static Ui()
        {
            // Under xunit's app domain Mono reads no settings section from the test's config, so
            // the start's one-time Upgrade() would save every setting empty; it is skipped here.
            Properties.Settings.Default.Migrate_User_Settings = false;
        }

        public static void Run(Action body, Action<Form> answer, bool messageBoxes = false)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                var seen = new HashSet<Form>();
                var timer = new System.Windows.Forms.Timer { Interval = 150 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (!form.Visible || !seen.Add(form)) continue;
                        // Answered after this tick returns, so a window the answer opens is answered too.
                        form.BeginInvoke((Action)(() =>
                        {
                            // A plain message box is the start's report of an unexpected error (with
                            // messageBoxes, a program that answers with message boxes: handed to answer).
                            if (!messageBoxes && form.GetType().Name == "MessageBoxForm") { error = error ?? new Exception(Field<string>(form, "msgbox_text")); form.Close(); return; }
                            try { answer(form); }
                            catch (Exception ex) { error = error ?? ex; form.Close(); }
                        }));
                    }
                };
                timer.Start();
                try { body(); }
                catch (Exception ex) { error = error ?? ex; }
                timer.Stop();
                timer.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!thread.Join(TimeSpan.FromSeconds(120))) throw new TimeoutException("the window was not answered");
            if (error != null) throw new Exception("UI thread failed", error);
        }

        /// <summary>Starts the program as its users do: CMain.Main with these arguments.</summary>
        public static void Main(params string[] arguments)
        {
            typeof(CMain).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { arguments });
        }

        public static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null) return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>Calls the handler a control is wired to, as its click would.</summary>
        public static void Handler(object owner, string name)
        {
            MethodInfo handler = owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
            handler.Invoke(owner, new object[] { owner, handler.GetParameters()[1].ParameterType == typeof(EventArgs) ? EventArgs.Empty : null });
        }

        /// <summary>The text of an FMessage, and a click on its one button (OK/Yes, or No when yes is false).</summary>
        public static string Answer(Form message, bool yes = true)
        {
            string text = Field<Label>(message, "lblMessage").Text;
            Button ok = Field<Button>(message, "btnOK");
            (ok.Visible ? ok : Field<Button>(message, yes ? "btnYes" : "btnNo")).PerformClick();
            return text;
        }

        /// <summary>Answers the next showing of a file dialog (Mono keeps one window a dialog): opens file,
        /// or cancels when file is null. Called on the UI thread before the dialog opens.</summary>
        public static void Choose(FileDialog dialog, string file)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 150 };
            timer.Tick += (s, e) =>
            {
                if (!Field<Form>(dialog, "form").Visible) return;
                timer.Stop();
                if (file != null) Field<ComboBox>(dialog, "fileNameComboBox").Text = file;
                Field<Button>(dialog, file == null ? "cancelButton" : "openSaveButton").PerformClick();
            };
            timer.Start();
        }

        public static string Text(string key)
        {
            return CApplication.InitializaLanguageManager(Properties.Settings.Default.Language, typeof(CMain).Assembly).GetString(key);
        }
    }
}
