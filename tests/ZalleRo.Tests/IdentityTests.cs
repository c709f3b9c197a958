/*
 * Tests ClientIdentity, which keeps a GUID client id in a file, and FirstPurchaseFlag, which
 * records names in a file and decides whether a purchase is the first manual one.
 */
using ZalleRo.Client.Core.Identity;

namespace ZalleRo.Tests;

public class IdentityTests
{
    [Fact]
    public void ClientIdIsCreatedKeptAndReplacedWhenMalformed()
    {
        using var dir = new TempDir();
        var path = dir.File("roaming/client-id");
        // The roaming folder does not exist yet; GetOrCreate creates it and writes a new GUID.
        var id = ClientIdentity.GetOrCreate(path);
        Assert.True(Guid.TryParse(id, out _));
        // A second call reads the same id back.
        Assert.Equal(id, ClientIdentity.GetOrCreate(path));

        File.WriteAllText(path, "not-a-guid");
        // Contents that are not a GUID are replaced by a new id, which is also written to the
        // file.
        var fresh = ClientIdentity.GetOrCreate(path);
        Assert.NotEqual(id, fresh);
        Assert.Equal(fresh, File.ReadAllText(path));
    }

    [Fact]
    public void LegacyClientIdIsCopiedForwardOnlyWhenTheRoamingOneIsMissing()
    {
        using var dir = new TempDir();
        var legacy = dir.File("legacy-id");
        var legacyId = Guid.NewGuid().ToString();
        // The whitespace around the legacy id must be trimmed off, both in the id returned and in
        // the copy written.
        File.WriteAllText(legacy, "  " + legacyId + "\n");

        var path = dir.File("roaming/client-id");
        Assert.Equal(legacyId, ClientIdentity.GetOrCreate(path, legacy));
        Assert.Equal(legacyId, File.ReadAllText(path));

        var other = dir.File("other-id");
        var otherId = Guid.NewGuid().ToString();
        File.WriteAllText(other, otherId);
        // When the target already holds an id, the legacy file is ignored.
        Assert.Equal(otherId, ClientIdentity.GetOrCreate(other, legacy));
    }

    [Fact]
    public void FirstPurchaseFlagMarksTrimmedNamesOnce()
    {
        using var dir = new TempDir();
        var path = dir.File("flags/first-purchase-done");
        Assert.False(FirstPurchaseFlag.IsSet("ana", path));

        // Names are trimmed before they are stored and checked, so the second Mark adds no line.
        // Matching is case-sensitive, so "Ana" is not set.
        FirstPurchaseFlag.Mark(" ana ", path);
        FirstPurchaseFlag.Mark("ana", path);
        Assert.True(FirstPurchaseFlag.IsSet("ana  ", path));
        Assert.False(FirstPurchaseFlag.IsSet("Ana", path));
        Assert.Single(File.ReadAllLines(path));

        // A purchase is the first manual one only when there is no local flag and the server total
        // is 0.
        Assert.True(FirstPurchaseFlag.IsFirstManual(localSet: false, serverTotalCents: 0));
        Assert.False(FirstPurchaseFlag.IsFirstManual(localSet: true, serverTotalCents: 0));
        Assert.False(FirstPurchaseFlag.IsFirstManual(localSet: false, serverTotalCents: 1));
    }
}
