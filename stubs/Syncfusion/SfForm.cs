// Stand-in for Syncfusion's SfForm and licence provider (the product is not served here): only the
// members this suite calls, on a plain Windows Forms Form.
namespace Syncfusion.Licensing
{
    /// <summary>Takes the registered key; it checks nothing and makes no key.</summary>
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey) { }
    }
}

namespace Syncfusion.WinForms.Controls
{
    /// <summary>A plain Form carrying the styling members the suite sets.</summary>
    public class SfForm : Form
    {
        public SfFormStyle Style { get; } = new();

        public Size IconSize { get; set; }

        /// <summary>
        /// Control.InvokeAsync of .NET 9, which .NET Framework lacks: runs the callback on the UI
        /// thread and completes when it has run.
        /// </summary>
        public Task InvokeAsync(Action callback, CancellationToken cancellationToken = default)
            => InvokeAsync<object?>(() => { callback(); return null; }, cancellationToken);

        public Task<T> InvokeAsync<T>(Func<T> callback, CancellationToken cancellationToken = default)
        {
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (cancellationToken.IsCancellationRequested)
            {
                completion.SetCanceled();
                return completion.Task;
            }

            BeginInvoke(new Action(() =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    completion.TrySetCanceled();
                    return;
                }

                try
                {
                    completion.TrySetResult(callback());
                }
                catch (Exception ex)
                {
                    completion.TrySetException(ex);
                }
            }));
            return completion.Task;
        }
    }

    public class SfFormStyle
    {
        public TitleBarStyle TitleBar { get; } = new();

        public BorderStyle Border { get; } = new();

        public BorderStyle InactiveBorder { get; } = new();

        public MdiChildStyle MdiChild { get; } = new();

        public class TitleBarStyle
        {
            public Color BackColor { get; set; }
        }

        public class BorderStyle
        {
            public Color Color { get; set; }

            public int Width { get; set; }
        }

        public class MdiChildStyle
        {
            public HorizontalAlignment IconHorizontalAlignment { get; set; }

            public System.Windows.Forms.VisualStyles.VerticalAlignment IconVerticalAlignment { get; set; }
        }
    }
}
