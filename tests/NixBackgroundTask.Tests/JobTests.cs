using Xunit;
using static Utility.Common.Utility;

public class JobTests
{
    [Fact]
    public void DomViewKeepsLeafElementsAndGetKeyValueTheFirst()
    {
        Dictionary<string, List<string>> values = new();
        DomView(values, "<a><b>1</b><c><b>2</b></c></a>");
        Assert.Equal("1", GetKeyValue(values, "b"));
        Assert.Null(GetKeyValue(values, "c"));

        values.Clear();
        DomView(values, "LaunchApplication");
        Assert.Empty(values);
    }
}
