[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StreamRecorders2.Tests
{
    /// <summary>
    /// One UI thread with a message loop for all tests, as the program has; tests reach it through
    /// Run and wait on it with WaitFor.
    /// </summary>
    static class Ui
    {
        private static readonly Control invoker = Start();

        private static Control Start()
        {
            Control? control = null;
            using var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                control = new Control();
                _ = control.Handle;
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return control!;
        }

        public static T Run<T>(Func<T> func) => invoker.InvokeRequired ? (T)invoker.Invoke(func) : func();

        public static void Run(Action action) => Run(() =>
        {
            action();
            return 0;
        });

        /// <summary>
        /// Clicks without waiting, for a click that opens a modal dialog.
        /// </summary>
        public static void ClickLater(Button button) => invoker.BeginInvoke(new Action(button.PerformClick));

        /// <summary>
        /// Polls the probe on the UI thread until it gives a value, or fails after the timeout.
        /// </summary>
        public static T WaitFor<T>(Func<T?> probe, double seconds = 15, string what = "") where T : class
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                if (Run(probe) is T value)
                    return value;
                Thread.Sleep(100);
            }
            throw new TimeoutException($"Not seen in {seconds} s: {what}");
        }

        public static void WaitUntil(Func<bool> condition, double seconds = 15, string what = "") =>
            WaitFor(() => condition() ? "" : null, seconds, what);

        public static T OpenForm<T>() where T : Form =>
            WaitFor(() => Application.OpenForms.OfType<T>().FirstOrDefault());

        /// <summary>
        /// Clicks a dialog's button and waits until the dialog has closed and its ShowDialog has
        /// returned, so that what the caller does next has been done. Under Mono a dialog leaves
        /// OpenForms before its ShowDialog returns.
        /// </summary>
        public static void CloseWith(Form dialog, string button)
        {
            Run(() => Button(dialog, button).PerformClick());
            WaitUntil(() => !Application.OpenForms.Cast<Form>().Contains(dialog) && !dialog.Modal);
        }

        /// <summary>
        /// Mono shows MessageBox.Show as a form of its own.
        /// </summary>
        public static Form OpenMessageBox() =>
            WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm"));

        public static Button Button(Control parent, string text) =>
            All(parent).OfType<Button>().First(b => b.Text == text);

        /// <summary>
        /// Clicks a control that has no PerformClick, such as a panel.
        /// </summary>
        public static void Click(Control control) => new Clicker().Click(control);

        private sealed class Clicker : Control
        {
            public void Click(Control control) => InvokeOnClick(control, EventArgs.Empty);
        }

        public static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        public static T Named<T>(Control parent, string name) where T : Control =>
            (T)parent.Controls.Find(name, true).Single();
    }
}
