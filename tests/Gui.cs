/*
 * Runs WinForms test bodies on their own STA thread and lets tests reach into forms by field name.
 * Run starts that thread, keeps any exception the body throws, disposes every form still open, and
 * rethrows on the caller after at most 90 seconds. Answer starts WinForms timers on the test
 * thread before calling a trigger that shows modal dialogs. Each tick takes the topmost visible
 * modal form, records its title and message text, and passes it to the next queued answer. Get,
 * Type, Click and Close act on private fields by name. Start and Opened build the main window, and
 * Opened also opens the device. The assembly attribute stops xUnit from running tests in parallel,
 * so tests that share Application.OpenForms or process environment variables do not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SelsaTiaGUI.Tests
{
    // Drives the real forms: runs a test body on one STA thread, answers the modal dialogs it opens.
    static class Gui
    {
        /// <summary>
        /// Blocks the caller until body ends on the new thread. An exception from body is rethrown
        /// here as the inner exception of a new one with the same message.
        /// </summary>
        public static void Run(Action body)
        {
            // Written only by the worker thread and read only after Join has returned.
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) { failure = e; }
                finally
                {
                    // OpenForms is copied to a list first because disposing a form removes it from
                    // the live collection that is being enumerated. Forms left open would
                    // otherwise stay in OpenForms for the next test.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                        f.Dispose();
                }
            });
            // Forms and modal dialogs need a single-threaded apartment, and the apartment state
            // has to be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // A hung body leaves its thread running, and the test fails with a timeout instead of
            // blocking the whole run.
            if (!thread.Join(TimeSpan.FromSeconds(90)))
                throw new TimeoutException("GUI test did not finish");
            if (failure != null)
                throw new Exception(failure.Message, failure);
        }

        // Runs trigger (which opens modal dialogs) and hands each dialog that shows up to the next answer.
        // An answer may open further dialogs: a fresh timer goes on answering while it runs.
        public static List<string> Answer(Action trigger, params Action<Form>[] answers)
        {
            // Holds the title and message of each answered dialog, in answering order, for the
            // test to assert on.
            var seen = new List<string>();
            var queue = new Queue<Action<Form>>(answers);
            // A dialog stays in OpenForms while its answer works on it. Without this set, later
            // ticks would hand the same dialog to the next answer as well.
            var handled = new HashSet<Form>();
            var timers = new List<System.Windows.Forms.Timer>();
            // Declared before it is assigned so that the lambda can call itself to start another
            // timer.
            Action poll = null;
            poll = () =>
            {
                // Forms timers tick on this thread's message loop, which keeps running inside
                // ShowDialog. Ticks therefore still arrive while trigger is blocked on a modal
                // dialog.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timers.Add(timer);
                timer.Tick += (s, e) =>
                {
                    // The last visible modal form in OpenForms is taken to be the topmost dialog.
                    Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                    // A tick does nothing when no dialog is up, when the top dialog has already
                    // been answered, or when no answers are left. Any further dialog then stays
                    // open.
                    if (top == null || handled.Contains(top) || queue.Count == 0)
                        return;
                    handled.Add(top);
                    timer.Stop();
                    seen.Add(top.Text + ": " + MessageText(top));
                    var answer = queue.Dequeue();
                    // A new timer is started before the answer runs. An answer such as clicking OK
                    // can open a nested modal dialog and block inside it, and only a fresh timer
                    // can answer that dialog.
                    poll();
                    answer(top);
                };
                timer.Start();
            };
            poll();
            // The timers are stopped and disposed even when trigger throws, so none of them
            // answers dialogs opened by later code.
            try { trigger(); }
            finally { foreach (var t in timers) { t.Stop(); t.Dispose(); } }
            return seen;
        }

        /// <summary>
        /// Reads a private msgbox_text field declared on the dialog's own type. A form without that
        /// field gives an empty string.
        /// </summary>
        public static string MessageText(Form f)
        {
            var field = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return field == null ? "" : (string)field.GetValue(f);
        }

        /// <summary>
        /// Searches from the runtime type up through each base class, because GetField on a derived
        /// type does not return private fields declared in a base class. The cast to T throws if
        /// the field holds some other type.
        /// </summary>
        public static T Get<T>(object owner, string name)
        {
            Type t = owner.GetType();
            while (t != null)
            {
                var f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (f != null)
                    return (T)f.GetValue(owner);
                t = t.BaseType;
            }
            // Reached only when no class in the chain declares the field.
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        // Pumps the message loop for a while (focus and activation arrive from X asynchronously).
        public static void Pump(int ms = 300)
        {
            var until = DateTime.Now.AddMilliseconds(ms);
            // DoEvents handles pending messages, and the short sleep keeps the loop from spinning
            // at full speed.
            while (DateTime.Now < until) { Application.DoEvents(); Thread.Sleep(10); }
        }

        public static void Type(Form f, string box, string text) { Get<TextBox>(f, box).Text = text; }

        /// <summary>
        /// PerformClick goes through the button's own click handling, not just its event handler.
        /// </summary>
        public static void Click(Form f, string button) { Get<Button>(f, button).PerformClick(); }

        /// <summary>
        /// Setting DialogResult on a modal form ends its ShowDialog with that result.
        /// </summary>
        public static void Close(Form f, DialogResult result) { f.DialogResult = result; }

        public static string TempDir()
        {
            // A random GUID gives each call its own new directory. Nothing deletes it afterwards.
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "selsatia-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            return dir;
        }

        // An item with the values Configuration's grid gives it.
        public static T Item<T>(T item, double low, double high, string value) where T : testprogram.testitem.TestItem
        {
            item.setLowLimit(low);
            item.setHighLimit(high);
            item.setStrValue(value);
            return item;
        }

        // The main window with the device opened (OPEN).
        public static BriteFen.MainForm Opened(string program = "")
        {
            var main = Start(program);
            Click(main, "StartAlgo");
            // Gives the messages that follow the click 300 ms to be processed before the status
            // text is read.
            Pump();
            // Fails the calling test early when no device could be opened.
            Xunit.Assert.Contains("is connected", Get<TextBox>(main, "textBox_Status").Text);
            return main;
        }

        public static BriteFen.MainForm Start(string program = "")
        {
            // The program file path is the first argument; the other two are left empty.
            var form = new BriteFen.MainForm(program, "", "");
            form.Show();
            // Handles the pending messages from showing the form before the test touches it.
            Application.DoEvents();
            return form;
        }
    }
}
