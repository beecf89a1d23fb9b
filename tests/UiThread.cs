using System.Windows.Forms;

namespace Tests;

/// <summary>
/// One UI thread for all the tests, kept running as a program's is: Mono's Windows Forms
/// synchronization context posts to the first UI thread only.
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
}
