/*
 * Checks that the share module's open call writes one share line, mapping message to text and url
 * to uri, and resolves true. A URL that cannot be parsed instead rejects with the error message
 * and shares nothing.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static EVDERIA.Tests.AppHarness;

public class ShareTests
{
    [Fact]
    public void OpenSharesTitleMessageAndUrlThenCallsSuccess()
    {
        var output = Run(Call(1, "CytatroRNShare", "open", new { title = "Trip", message = "Look", url = "https://example.com/a" }));

        Assert.Contains(output, line => JToken.DeepEquals(line, JObject.Parse("{\"share\":{\"title\":\"Trip\",\"text\":\"Look\",\"uri\":\"https://example.com/a\"}}")));
        Assert.True((bool)output.Reply(1)["resolve"][0]);
    }

    [Fact]
    public void OpenWithABadUrlCallsErrorWithItsMessageAndSharesNothing()
    {
        var output = Run(Call(1, "CytatroRNShare", "open", new { title = "Trip", url = "not a url" }));

        // The rejection carries the parse error's message, which starts with "Invalid URI".
        Assert.StartsWith("Invalid URI", (string)output.Reply(1)["reject"][0]);
        Assert.DoesNotContain(output, line => line["share"] != null);
    }
}
