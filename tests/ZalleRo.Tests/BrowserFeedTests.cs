/*
 * Checks that ResolveStableWin64 takes the win64 chrome entry of the Stable channel, and that it
 * throws InvalidOperationException when any part of that path is missing.
 */
using ZalleRo.Client.Core.Browser;

namespace ZalleRo.Tests;

public class BrowserFeedTests
{
    [Fact]
    public void FeedGivesTheStableWin64ChromeDownload()
    {
        // Beta and chromedriver also have win64 entries, and linux64 comes first in Stable's
        // chrome list, so only a correct walk of Stable's chrome array gives "1.2.3" with the
        // win64 zip.
        const string json = """
        { "channels": {
            "Beta": { "version": "2.0", "downloads": { "chrome": [ { "platform": "win64", "url": "https://x/beta.zip" } ] } },
            "Stable": { "channel": "Stable", "version": "1.2.3", "downloads": {
              "chrome": [ { "platform": "linux64", "url": "https://x/linux.zip" }, { "platform": "win64", "url": "https://x/win64.zip" } ],
              "chromedriver": [ { "platform": "win64", "url": "https://x/driver.zip" } ] } } } }
        """;
        Assert.Equal(new ChromeDownload("1.2.3", "https://x/win64.zip"), ChromeForTestingFeed.ResolveStableWin64(json));
    }

    [Theory]
    [InlineData("""{ "channels": { "Beta": { "version": "1", "downloads": { "chrome": [] } } } }""")]
    [InlineData("""{ "channels": { "Stable": { "version": "1", "downloads": { "chrome": [ { "platform": "mac-x64", "url": "u" } ] } } } }""")]
    [InlineData("""{ "channels": { "Stable": { "downloads": { "chrome": [ { "platform": "win64", "url": "u" } ] } } } }""")]
    public void FeedWithoutAStableWin64DownloadThrows(string json)
        => Assert.Throws<InvalidOperationException>(() => ChromeForTestingFeed.ResolveStableWin64(json));
}
