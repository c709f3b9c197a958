namespace ZalleRo.Client.Core.Config;

/// <summary>
/// The single place the Throne creator handle lives in the client. The wishlist links
/// all derive from here so a handle change is one edit.
/// </summary>
public static class CreatorEndpoint
{
    /// <summary>Default handle.</summary>
    public const string DefaultHandle = "example_creator";

    /// <summary>Throne's profile editing page — the "Edit Throne Profile" target.
    /// Deliberately not derived from <see cref="WishlistUrl"/>/<see cref="DefaultHandle"/>.</summary>
    public const string ProfileUrl = "https://throne.com/profile/page";

    /// <summary>Resolves the creator wishlist URL from the
    /// <c>ZALLERO_CREATOR_HANDLE</c> environment variable (falling back to the built-in
    /// default); the lookup is injected so tests stay deterministic.</summary>
    public static string WishlistUrl(Func<string, string?> getEnvironmentVariable)
    {
        var handleOverride = getEnvironmentVariable("ZALLERO_CREATOR_HANDLE");
        // An unset, empty or whitespace-only variable uses the built-in handle.
        if (string.IsNullOrWhiteSpace(handleOverride))
        {
            handleOverride = DefaultHandle;
        }

        // Trimming keeps surrounding spaces out of the URL. The handle is otherwise appended as
        // given.
        return "https://throne.com/" + handleOverride.Trim();
    }
}
