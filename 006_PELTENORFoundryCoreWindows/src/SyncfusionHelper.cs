/*
 * Registers the license key through the library's license provider.
 */
using Syncfusion.Licensing;

namespace PELTENOR.Foundry.Core.Windows;

public static class SyncfusionHelper
{
    public static void RegisterLicense()
    {
        SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
    }
}
