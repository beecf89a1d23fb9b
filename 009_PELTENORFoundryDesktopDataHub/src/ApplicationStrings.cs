using System.Globalization;
using PELTENOR.Foundry.Desktop.DataHub.Properties;

namespace PELTENOR.Foundry.Desktop.DataHub;

/// <summary>
/// The desktop's user-facing texts, read from <see cref="Resources"/>; methods fill the text's
/// placeholders with their arguments in order.
/// </summary>
public static class ApplicationStrings
{
    public static string CheckForUpdatedTags => Resources.Check_ForUpdatedTags!;

    public static string ConnectionStringMustBeValidUri => Resources.Validation_ConnectionStringMustBeValidURI!;

    public static string ConnectionStringMustHaveHost => Resources.Validation_ConnectionStringMustHaveAHost!;

    public static string ConnectionStringMustHaveValidPort => Resources.Validation_ConnectionStringMustHaveValidPort!;

    public static string DataHubNameIsRequired => Resources.Validation_DataHubNameIsRequired!;

    public static string DataHubTagAddressCopied => Resources.DataHubTagAddressCopied!;

    public static string ExportDefaultFilename => Resources.Export_DefaultFilename!;

    public static string ExportExportingTags => Resources.Export_ExportingTags!;

    public static string ExportSaveFileFilter => Resources.Export_SaveFileFilter!;

    public static string FailedToCopyDataHubTagAddress => Resources.Failed_CopyingDataHubTagAddress!;

    public static string LoadedActivityLog => Resources.Loaded_ActivityLog!;

    public static string LoadingActivityLog => Resources.Loading_ActivityLog!;

    public static string LoadingTags => Resources.Loading_Tags!;

    public static string NoDataHubSelected => Resources.NoServerSelected!;

    public static string NotAvailableAbbreviation => Resources.NotAvailableAbbreviation!;

    public static string QualityBad => Resources.Quality_Bad!;

    public static string QualityGood => Resources.Quality_Good!;

    public static string QualityUnknown => Resources.Quality_Unknown!;

    public static string QualityWarning => Resources.Quality_Warning!;

    public static string RefreshCancelled => Resources.RefreshCancelled!;

    public static string SuccessfullyAddedConnection => Resources.Success_AddingServerConnection!;

    public static string SuccessfullyEditedConnection => Resources.Success_EditingServerConnection!;

    public static string SuccessfullyRemovedConnection => Resources.Success_RemovingConnection!;

    public static string TitleAddServerConnection => Resources.Title_AddServerConnection!;

    public static string TitleConfirmRemove => Resources.Title_Confirm_Remove!;

    public static string TitleEditServerConnection => Resources.Title_EditServerConnection!;

    public static string TitleError => Resources.Title_Error!;

    public static string TitleErrorSavingServerConnection => Resources.Title_ErrorSavingServerConnection!;

    public static string TitleExport => Resources.Title_Export!;

    public static string TitleExportError => Resources.Title_ExportError!;

    public static string TitleValidation => Resources.Title_Validation!;

    public static string UnknownError => Resources.UnknownError!;

    public static string AreYouSureRemoveServerConnection(string name) => Format(Resources.Question_AreYouSureRemoveServerConnection, name);

    public static string ErrorAddingServer(string error) => Format(Resources.Error_AddingServer, error);

    public static string ErrorChangingTab(string error) => Format(Resources.Error_ChangingTab, error);

    public static string ErrorEditingServer(string error) => Format(Resources.Error_EditingServer, error);

    public static string ErrorExpandingDetail(string error) => Format(Resources.Error_ExpandingDetail, error);

    public static string ErrorExportingTags(string error) => Format(Resources.Error_ExportingTags, error);

    public static string ErrorLoading(string error) => Format(Resources.Error_Loading, error);

    public static string ErrorLoadingActivityLog(string error) => Format(Resources.Error_LoadingActivityLog, error);

    public static string ErrorLoadingGroups(string error) => Format(Resources.Error_LoadingGroups, error);

    public static string ErrorLoadingTagsForGroup(string group, string error) => Format(Resources.Error_LoadingTags_ForGroup, group, error);

    public static string ErrorLoadingUpdatedTags(string error) => Format(Resources.Error_LoadingUpdatedTags, error);

    public static string ErrorRefreshing(string error) => Format(Resources.Error_Refreshing, error);

    public static string ErrorRemovingServer(string error) => Format(Resources.Error_RemovingServerConnection, error);

    public static string ErrorSelectingDataHub(string error) => Format(Resources.Error_SelectingServer, error);

    public static string ExportTagsExportedSuccessfully(string path) => Format(Resources.Export_TagsExportedSuccessfully, path);

    public static string FailedToRemoveServerConnection(string name) => Format(Resources.Failed_RemoveServerConnection, name);

    public static string FailedToSaveServerConnection(string error) => Format(Resources.Failed_SaveServerConnectionToSetting, error);

    public static string LastInformationMessageFromServer(string dataHub, string message) => Format(Resources.LastInformationMessage_FromServer, dataHub, message);

    public static string LoadedGroupsFromServer(int count, string dataHub) => Format(Resources.Loaded_Groups_FromServer, count, dataHub);

    public static string LoadedTagsForGroup(int count, string group) => Format(Resources.Loaded_Tags_ForGroup, count, group);

    public static string LoadingFromDataHub(string dataHub) => Format(Resources.Loading_FromServer, dataHub);

    public static string LoadingTagsForGroupCancelled(string group) => Format(Resources.Loading_Tags_ForGroup_Cancelled, group);

    public static string LoadingTagsForGroups(string group) => Format(Resources.Loading_Tags_ForGroup, group);

    public static string ReceivedUpdatedTags(int count) => Format(Resources.Received_UpdatedTags, count);

    private static string Format(string? format, params object[] args) => string.Format(CultureInfo.CurrentCulture, format!, args);
}
