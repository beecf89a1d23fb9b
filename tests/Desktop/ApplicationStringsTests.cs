using System.Reflection;
using PELTENOR.Foundry.Desktop.DataHub;
using PELTENOR.Foundry.Desktop.DataHub.Properties;
using Xunit;

namespace Tests.Desktop;

public class ApplicationStringsTests
{
    [Fact]
    public void Every_resource_key_has_a_text()
    {
        var missing = typeof(Resources).GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
            .Where(p => p.PropertyType == typeof(string) && p.GetValue(null) == null)
            .Select(p => p.Name);

        Assert.Empty(missing);
    }

    [Fact]
    public void Texts_fill_their_arguments_in_order()
    {
        Assert.Equal("Loaded 12 groups from Plant 2.", ApplicationStrings.LoadedGroupsFromServer(12, "Plant 2"));
        Assert.Equal("Error loading tags for group 'Boiler': timed out", ApplicationStrings.ErrorLoadingTagsForGroup("Boiler", "timed out"));
        Assert.Equal("Last information message from Mock1: started", ApplicationStrings.LastInformationMessageFromServer("Mock1", "started"));
        Assert.Equal("Received 0 updated tags.", ApplicationStrings.ReceivedUpdatedTags(0));
    }
}
