using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Tests;

/// <summary>
/// One UI thread for all the tests, kept running as a program's is: Mono's Windows Forms
/// synchronization context posts to the first UI thread only. With it, the helpers that drive
/// forms from a test: calls on the UI thread, waits, clicks and message boxes.
/// </summary>
internal static class UiThread
{
    public static readonly Control Control = Start();

    private static Control Start()
    {
        Control? control = null;
        using var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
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

    /// <summary>Runs the call on the UI thread; a UI thread that does not answer fails the test.</summary>
    public static T Invoke<T>(Func<T> call)
    {
        var result = Control.BeginInvoke(call);
        Assert.True(result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)), "the UI thread does not answer");
        return (T)Control.EndInvoke(result)!;
    }

    /// <summary>Polls the condition until it holds; after the time the test fails with the message.</summary>
    public static void WaitUntil(Func<bool> condition, Func<string> failure, int seconds = 20)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, failure());
            Thread.Sleep(100);
        }
    }

    /// <summary>Waits for the newest visible form of type <typeparamref name="T"/> that matches to open.</summary>
    public static T WaitForForm<T>(Func<T, bool>? match = null) where T : Form
    {
        T? form = null;
        WaitUntil(() => (form = Invoke(() => Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible && (match?.Invoke(f) ?? true)))) != null,
            () => typeof(T).Name + " did not open");
        return form!;
    }

    /// <summary>
    /// Clicks the button once it takes clicks again (a closing dialog gives its owner back late), and
    /// returns at once: the click may open a modal dialog.
    /// </summary>
    public static void Click(Button button)
    {
        WaitUntil(() => Invoke(() => button.CanSelect), () => button.Name + " takes no clicks");
        Control.BeginInvoke(new Action(button.PerformClick));
    }

    /// <summary>Answers the open message box with the button of that text and returns the box's message.</summary>
    public static string AnswerMessageBox(string button = "OK")
    {
        var box = WaitForForm<Form>(f => f.GetType().Name.Contains("MessageBox"));
        var text = Invoke(() =>
        {
            All(box).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(box)!;
        });
        // Modal until MessageBox.Show has returned (it hides first), so a click that follows does not
        // land inside the call.
        WaitUntil(() => Invoke(() => !box.Modal), () => "the message box did not return");
        return text;
    }

    public static IEnumerable<Control> All(Control parent)
        => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
}
