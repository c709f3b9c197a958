/*
 * Checks that WishlistUrl builds its link from the trimmed ZALLERO_CREATOR_HANDLE value and falls
 * back to the example_creator handle when that value is blank or null.
 */
using ZalleRo.Client.Core.Config;

namespace ZalleRo.Tests;

public class CreatorEndpointTests
{
    [Fact]
    public void WishlistUrlUsesTheTrimmedHandleElseTheDefault()
    {
        Assert.Equal("https://throne.com/someone", CreatorEndpoint.WishlistUrl(n => n == "ZALLERO_CREATOR_HANDLE" ? " someone " : null));
        Assert.Equal("https://throne.com/example_creator", CreatorEndpoint.WishlistUrl(_ => "   "));
        Assert.Equal("https://throne.com/example_creator", CreatorEndpoint.WishlistUrl(_ => null));
    }
}
