using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LanvoBex;
using MeterSim;

namespace Tests
{
    /// <summary>
    /// Runs the configurator on one UI thread with its own message loop, and answers the message
    /// boxes and dialogs it opens, so that no test waits for a user.
    /// </summary>
    public static class Gui
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private static Control _marshal;
        private static readonly HashSet<Form> _answering = new HashSet<Form>();

        /// <summary>Texts of the message boxes shown, as "caption: text".</summary>
        public static readonly List<string> Messages = new List<string>();
        /// <summary>Answer to questions: Yes/OK when true, No/Cancel when false.</summary>
        public static bool Answer = true;
        /// <summary>Paths given, in turn, to the file dialogs; none left means Cancel.</summary>
        public static readonly Queue<string> Files = new Queue<string>();
        /// <summary>Fills in any other dialog and returns how to close it; null closes it with Cancel.</summary>
        public static Func<Form, DialogResult> OnDialog;
        /// <summary>Exceptions that escaped the configurator's handlers on the UI thread.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        public static void Run(Action action)
        {
            Run<object>(() => { action(); return null; });
        }

        public static T Run<T>(Func<T> func)
        {
            lock (typeof(Gui))
                if (_marshal == null)
                {
                    var ready = new ManualResetEventSlim();
                    var thread = new Thread(() =>
                    {
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);
                        Application.ThreadException += (s, e) => Errors.Add(e.Exception);
                        _marshal = new Control();
                        _marshal.CreateControl();
                        var closer = new System.Windows.Forms.Timer { Interval = 50 };
                        closer.Tick += (s, e) => AnswerModal();
                        closer.Start();
                        ready.Set();
                        Application.Run();
                    }) { IsBackground = true };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    ready.Wait();
                }
            T result = default(T);
            Exception error = null;
            _marshal.Invoke((MethodInvoker)(() =>
            {
                try { result = func(); }
                catch (Exception ex) { error = ex is TargetInvocationException ? ex.InnerException : ex; }
            }));
            if (error != null)
                throw new Exception(error.Message, error);
            return result;
        }

        private static void AnswerModal()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !_answering.Contains(f)).ToArray())
            {
                // Answered after this tick: a timer does not tick inside its own handler, and a message box that
                // the answer opens (file not found, a dialog's own message) is answered by a later tick.
                _answering.Add(f);
                _marshal.BeginInvoke((MethodInvoker)(() => { try { AnswerModal(f); } finally { _answering.Remove(f); } }));
            }
        }

        private static void AnswerModal(Form f)
        {
            if (f.GetType().Name == "MessageBoxForm")
            {
                Messages.Add(f.Text + ": " + Get<string>(f, "msgbox_text"));
                var buttons = Get<MessageBoxButtons>(f, "msgbox_buttons");
                bool yesNo = buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel;
                f.DialogResult = Answer ? (yesNo ? DialogResult.Yes : DialogResult.OK) : (yesNo ? DialogResult.No : DialogResult.Cancel);
            }
            else if (f.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm")
            {
                if (Files.Count == 0)
                {
                    f.DialogResult = DialogResult.Cancel;
                    return;
                }
                Controls(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = Files.Dequeue();
                Controls(f).OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            }
            else
            {
                DialogResult result = DialogResult.Cancel;
                try { if (OnDialog != null) result = OnDialog(f); }
                finally { f.DialogResult = result; }   // a failed answer closes the dialog too
            }
        }

        public static IEnumerable<Control> Controls(Control c)
        {
            foreach (Control x in c.Controls)
            {
                yield return x;
                foreach (Control y in Controls(x))
                    yield return y;
            }
        }

        public static T Get<T>(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, All);
                if (f != null)
                    return (T)f.GetValue(o);
                PropertyInfo p = t.GetProperty(name, All);
                if (p != null)
                    return (T)p.GetValue(o);
            }
            throw new MissingMemberException(o.GetType().Name, name);
        }

        public static void Set(object o, string name, object value)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, All);
                if (f != null) { f.SetValue(o, value); return; }
            }
            throw new MissingMemberException(o.GetType().Name, name);
        }

        public static object Call(object o, string method, params object[] args)
        {
            MethodInfo m = o.GetType().GetMethods(All).First(x => x.Name == method && x.GetParameters().Length == args.Length);
            return m.Invoke(o, args);
        }

        /// <summary>
        /// Presses the named control of the form or dialog as a user would: selects the tab pages that hold it, outer
        /// page first, fails when it is hidden or disabled, and raises its Click with PerformClick.
        /// </summary>
        public static void Click(Control owner, string control)
        {
            object c = Get<object>(owner, control);
            if (c is ToolStripItem item)
            {
                ToolStripItem top = item;
                for (ToolStripItem i = item; i != null; i = i.OwnerItem)
                {
                    if (!i.Available || !i.Enabled)
                        throw new InvalidOperationException(control + ": menu item " + i.Name + " is hidden or disabled");
                    top = i;
                }
                if (top.Owner is ContextMenuStrip menu)
                    Show(Controls(owner).First(x => x.ContextMenuStrip == menu));
                item.PerformClick();
                return;
            }
            ((IButtonControl)Show((Control)c)).PerformClick();
        }

        /// <summary>Moves the focus into the named control, as a click into it would; its pages are selected first.</summary>
        public static void Focus(Control owner, string control)
        {
            Control ctl = Show(Get<Control>(owner, control));
            ctl.Select();
            if (ctl.FindForm().ActiveControl != ctl)
                throw new InvalidOperationException(control + " takes no focus");
        }

        /// <summary>Selects the tab pages that hold the control, outer page first; fails when it stays hidden or disabled.</summary>
        private static Control Show(Control ctl)
        {
            var pages = new List<TabPage>();
            for (Control p = ctl; p != null; p = p.Parent)
                if (p is TabPage page)
                {
                    if (page is DevExpress.XtraTab.XtraTabPage x && !x.PageVisible)
                        throw new InvalidOperationException(ctl.Name + ": page " + page.Name + " is hidden");
                    pages.Insert(0, page);
                }
            foreach (TabPage page in pages)
                if (page.Parent is DevExpress.XtraTab.XtraTabControl tc)
                    tc.SelectedTabPage = (DevExpress.XtraTab.XtraTabPage)page;
                else
                    ((TabControl)page.Parent).SelectedTab = page;
            if (!ctl.Visible || !ctl.Enabled)
                throw new InvalidOperationException(ctl.Name + " is hidden or disabled");
            return ctl;
        }

        /// <summary>The configurator as Program.Main starts it, shown.</summary>
        public static FMain Start()
        {
            Messages.Clear();
            Errors.Clear();
            Files.Clear();
            Answer = true;
            OnDialog = null;
            // Settings saved by an earlier run would change the start; tests dispose of the form
            // without closing it, so nothing is saved beside the test host.
            System.IO.File.Delete(System.IO.Path.Combine(Application.StartupPath, "pro.ini"));
            var form = new FMain(new string[0]);
            form.Show();
            return form;
        }

        /// <summary>Connects over TCP to the stand-in at the given level (2 is selected by the test itself).</summary>
        public static bool Connect(FMain form, int port, int level, string password)
        {
            var tc = Get<DevExpress.XtraTab.XtraTabControl>(form, "tc_Connect");
            tc.SelectedTabPage = Get<DevExpress.XtraTab.XtraTabPage>(form, "P_IP");
            var ip = new[] { "ip1", "ip2", "ip3", "ip4" };
            var parts = new[] { 127, 0, 0, 1 };
            for (int i = 0; i < 4; i++)
                Get<DevExpress.XtraEditors.SpinEdit>(form, ip[i]).Value = parts[i];
            Get<DevExpress.XtraEditors.SpinEdit>(form, "s_IPPort").Value = port;
            Level(form, level);
            Get<DevExpress.XtraEditors.TextEdit>(form, "Pass").Text = password;
            Click(form, "b_Connect");
            return form.Connected;
        }

        /// <summary>Selects the access level; the developer's (2) is added by the test itself.</summary>
        public static void Level(FMain form, int level)
        {
            var acc = Get<DevExpress.XtraEditors.ComboBoxEdit>(form, "TAcc");
            if (level == 2 && acc.Properties.Items.Count < 3)
                acc.Properties.Items.Add("Разработчик");
            acc.SelectedIndex = level;
        }

        /// <summary>The lines of the configurator's log.</summary>
        public static string Log(FMain form)
        {
            var list = Get<DevExpress.XtraEditors.ListBoxControl>(form, "StatusList");
            return string.Join("\n", list.Items.Cast<object>());
        }

        /// <summary>A meter stand-in on a free port.</summary>
        public static MeterServer Meter(bool dcc = false)
        {
            var sim = new MeterServer(0, new MeterOptions { Dcc = dcc });
            sim.Start();
            return sim;
        }
    }
}
