/*
 * Drives modal dialogs during tests. A WinForms timer polls every 100 ms on the test's own thread,
 * takes the newest visible form, and hands each newly seen form to the next scripted step. Handled
 * counts the steps used, and LastMessage keeps the text of the last non-login form so tests can
 * check what a prompt said. Parallel tests are turned off because Application.OpenForms is shared
 * by the whole process.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// 在测试自己的线程上用 WinForms Timer 操作对话框：每次出现新窗口时交给下一个动作处理。
    /// </summary>
    public sealed class FormDriver : IDisposable
    {
        /// <summary>
        /// A Forms timer ticks through the thread's message loop, so steps run only while something
        /// pumps messages, such as a modal dialog that is showing.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 100 };
        private readonly Action<Form>[] steps;
        private Form current;
        public int Handled { get; private set; }
        public string LastMessage { get; private set; }

        public FormDriver(params Action<Form>[] steps)
        {
            this.steps = steps;
            timer.Tick += (s, e) => Tick();
            timer.Start();
        }

        private void Tick()
        {
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
            // A dialog that stays open across ticks gets only one step. Once every step is used,
            // later forms are left alone.
            if (form == null || form == current || Handled >= steps.Length)
                return;
            current = form;
            if (form.GetType().Name != "LoginForm")
                LastMessage = string.Join(" ", form.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(form)));
            // The index uses the old count and then increments it, so a step that throws still
            // counts as handled.
            steps[Handled++](form);
        }

        public static Action<Form> Login(string idNo, string pin)
        {
            return form =>
            {
                ComboBox cbo = (ComboBox)form.Controls.Find("cboCert", true)[0];
                // Picks the first certificate entry containing the ID number. This throws if there
                // is none.
                cbo.SelectedItem = cbo.Items.Cast<string>().First(i => i.Contains(idNo));
                form.Controls.Find("txtPin", true)[0].Text = pin;
                // 在对话框自己的消息循环里点击：Mono 的 Timer 在 Tick 处理期间不会再触发，嵌套的提示框就没人关闭
                form.BeginInvoke(new Action(((Button)form.Controls.Find("btnOK", true)[0]).PerformClick));
            };
        }

        public static readonly Action<Form> Close = form => form.Close();

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
