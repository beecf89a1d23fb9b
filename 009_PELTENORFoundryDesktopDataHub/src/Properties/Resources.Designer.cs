using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace PELTENOR.Foundry.Desktop.DataHub.Properties;

/// <summary>
/// Strongly-typed resource class for looking up localized strings.
/// </summary>
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
[DebuggerNonUserCode]
internal class Resources
{
    private static ResourceManager? resourceMan;
    private static CultureInfo? resourceCulture;

    internal Resources()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceManager
    {
        get
        {
            if (resourceMan is null)
            {
                resourceMan = new ResourceManager("PELTENOR.Foundry.Desktop.DataHub.Properties.Resources", typeof(Resources).Assembly);
            }
            return resourceMan;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static CultureInfo? Culture
    {
        get => resourceCulture;
        set => resourceCulture = value;
    }

    internal static string? Check_ForUpdatedTags => ResourceManager.GetString("Check_ForUpdatedTags", resourceCulture);

    internal static string? DataHubTagAddressCopied => ResourceManager.GetString("DataHubTagAddressCopied", resourceCulture);

    internal static string? Error_AddingServer => ResourceManager.GetString("Error_AddingServer", resourceCulture);

    internal static string? Error_ChangingTab => ResourceManager.GetString("Error_ChangingTab", resourceCulture);

    internal static string? Error_EditingServer => ResourceManager.GetString("Error_EditingServer", resourceCulture);

    internal static string? Error_ExpandingDetail => ResourceManager.GetString("Error_ExpandingDetail", resourceCulture);

    internal static string? Error_ExportingTags => ResourceManager.GetString("Error_ExportingTags", resourceCulture);

    internal static string? Error_Loading => ResourceManager.GetString("Error_Loading", resourceCulture);

    internal static string? Error_LoadingActivityLog => ResourceManager.GetString("Error_LoadingActivityLog", resourceCulture);

    internal static string? Error_LoadingGroups => ResourceManager.GetString("Error_LoadingGroups", resourceCulture);

    internal static string? Error_LoadingTags_ForGroup => ResourceManager.GetString("Error_LoadingTags_ForGroup", resourceCulture);

    internal static string? Error_LoadingUpdatedTags => ResourceManager.GetString("Error_LoadingUpdatedTags", resourceCulture);

    internal static string? Error_Refreshing => ResourceManager.GetString("Error_Refreshing", resourceCulture);

    internal static string? Error_RemovingServerConnection => ResourceManager.GetString("Error_RemovingServerConnection", resourceCulture);

    internal static string? Error_SelectingServer => ResourceManager.GetString("Error_SelectingServer", resourceCulture);

    internal static string? Error_Unexpected => ResourceManager.GetString("Error_Unexpected", resourceCulture);

    internal static string? Export_DefaultFilename => ResourceManager.GetString("Export_DefaultFilename", resourceCulture);

    internal static string? Export_ExportingTags => ResourceManager.GetString("Export_ExportingTags", resourceCulture);

    internal static string? Export_SaveFileFilter => ResourceManager.GetString("Export_SaveFileFilter", resourceCulture);

    internal static string? Export_TagsExportedSuccessfully => ResourceManager.GetString("Export_TagsExportedSuccessfully", resourceCulture);

    internal static string? Failed_CopyingDataHubTagAddress => ResourceManager.GetString("Failed_CopyingDataHubTagAddress", resourceCulture);

    internal static string? Failed_RemoveServerConnection => ResourceManager.GetString("Failed_RemoveServerConnection", resourceCulture);

    internal static string? Failed_SaveServerConnectionToSetting => ResourceManager.GetString("Failed_SaveServerConnectionToSetting", resourceCulture);

    internal static string? LastInformationMessage_FromServer => ResourceManager.GetString("LastInformationMessage_FromServer", resourceCulture);

    internal static string? Loaded_ActivityLog => ResourceManager.GetString("Loaded_ActivityLog", resourceCulture);

    internal static string? Loaded_Groups_FromServer => ResourceManager.GetString("Loaded_Groups_FromServer", resourceCulture);

    internal static string? Loaded_Tags_ForGroup => ResourceManager.GetString("Loaded_Tags_ForGroup", resourceCulture);

    internal static string? Loading_ActivityLog => ResourceManager.GetString("Loading_ActivityLog", resourceCulture);

    internal static string? Loading_FromServer => ResourceManager.GetString("Loading_FromServer", resourceCulture);

    internal static string? Loading_Tags => ResourceManager.GetString("Loading_Tags", resourceCulture);

    internal static string? Loading_Tags_ForGroup => ResourceManager.GetString("Loading_Tags_ForGroup", resourceCulture);

    internal static string? Loading_Tags_ForGroup_Cancelled => ResourceManager.GetString("Loading_Tags_ForGroup_Cancelled", resourceCulture);

    internal static string? NoServerSelected => ResourceManager.GetString("NoServerSelected", resourceCulture);

    internal static string? NoTags_ForGroup => ResourceManager.GetString("NoTags_ForGroup", resourceCulture);

    internal static string? NotAvailableAbbreviation => ResourceManager.GetString("NotAvailableAbbreviation", resourceCulture);

    internal static string? Quality_Bad => ResourceManager.GetString("Quality_Bad", resourceCulture);

    internal static string? Quality_Good => ResourceManager.GetString("Quality_Good", resourceCulture);

    internal static string? Quality_Unknown => ResourceManager.GetString("Quality_Unknown", resourceCulture);

    internal static string? Quality_Warning => ResourceManager.GetString("Quality_Warning", resourceCulture);

    internal static string? Question_AreYouSureRemoveServerConnection => ResourceManager.GetString("Question_AreYouSureRemoveServerConnection", resourceCulture);

    internal static string? Received_UpdatedTags => ResourceManager.GetString("Received_UpdatedTags", resourceCulture);

    internal static string? RefreshCancelled => ResourceManager.GetString("RefreshCancelled", resourceCulture);

    internal static string? Success_AddingServerConnection => ResourceManager.GetString("Success_AddingServerConnection", resourceCulture);

    internal static string? Success_EditingServerConnection => ResourceManager.GetString("Success_EditingServerConnection", resourceCulture);

    internal static string? Success_RemovingConnection => ResourceManager.GetString("Success_RemovingConnection", resourceCulture);

    internal static string? TagGrid_Column_Address => ResourceManager.GetString("TagGrid_Column_Address", resourceCulture);

    internal static string? TagGrid_Column_DataHubTagAddress => ResourceManager.GetString("TagGrid_Column_DataHubTagAddress", resourceCulture);

    internal static string? TagGrid_Column_Description => ResourceManager.GetString("TagGrid_Column_Description", resourceCulture);

    internal static string? TagGrid_Column_LastUpdated => ResourceManager.GetString("TagGrid_Column_LastUpdated", resourceCulture);

    internal static string? TagGrid_Column_Quality => ResourceManager.GetString("TagGrid_Column_Quality", resourceCulture);

    internal static string? TagGrid_Column_TagAlias => ResourceManager.GetString("TagGrid_Column_TagAlias", resourceCulture);

    internal static string? TagGrid_Column_Value => ResourceManager.GetString("TagGrid_Column_Value", resourceCulture);

    internal static string? Title_AddServerConnection => ResourceManager.GetString("Title_AddServerConnection", resourceCulture);

    internal static string? Title_Confirm_Remove => ResourceManager.GetString("Title_Confirm_Remove", resourceCulture);

    internal static string? Title_DataHubTagAddressCopied => ResourceManager.GetString("Title_DataHubTagAddressCopied", resourceCulture);

    internal static string? Title_EditServerConnection => ResourceManager.GetString("Title_EditServerConnection", resourceCulture);

    internal static string? Title_Error => ResourceManager.GetString("Title_Error", resourceCulture);

    internal static string? Title_ErrorSavingServerConnection => ResourceManager.GetString("Title_ErrorSavingServerConnection", resourceCulture);

    internal static string? Title_Export => ResourceManager.GetString("Title_Export", resourceCulture);

    internal static string? Title_ExportError => ResourceManager.GetString("Title_ExportError", resourceCulture);

    internal static string? Title_Validation => ResourceManager.GetString("Title_Validation", resourceCulture);

    internal static string? UnknownError => ResourceManager.GetString("UnknownError", resourceCulture);

    internal static string? Validation_ConnectionStringMustBeValidURI => ResourceManager.GetString("Validation_ConnectionStringMustBeValidURI", resourceCulture);

    internal static string? Validation_ConnectionStringMustHaveAHost => ResourceManager.GetString("Validation_ConnectionStringMustHaveAHost", resourceCulture);

    internal static string? Validation_ConnectionStringMustHaveValidPort => ResourceManager.GetString("Validation_ConnectionStringMustHaveValidPort", resourceCulture);

    internal static string? Validation_DataHubNameIsRequired => ResourceManager.GetString("Validation_DataHubNameIsRequired", resourceCulture);
}
