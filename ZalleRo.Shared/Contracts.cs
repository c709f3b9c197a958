/*
 * Immutable records with value equality carry gift events, stop and config messages, gift totals,
 * claim and approval statuses, and spending-limit data between parts of the program.
 */
using System;

namespace ZalleRo.Shared;

public sealed record GiftInfo(string Gifter, string Item, long AmountCents);

/// <summary>
/// Gift defaults to null, so a trigger can carry only a burst length.
/// </summary>
public sealed record GiftTrigger(int BurstMs, GiftInfo? Gift = null);

public sealed record Stop();

public sealed record CapsDto
{
    public int? MinIntervalMs { get; init; }
    public double? MaxSizeScale { get; init; }
    public int? MaxConcurrentPopups { get; init; }
}

public sealed record ConfigUpdate(CapsDto Caps);

public sealed record GiftStats(long TotalCents, string Currency, string LastGifter, long? LastGiftCents);

public sealed record ClaimResult(string Status);

public sealed record ThroneClaim(string ThroneUsername, long TotalGiftedCents);

public sealed record SpendingLimitInfo(
    long LimitCents,
    long SpentCents,
    long? PendingCents,
    DateTimeOffset? PendingActiveAt);

public sealed record BatchApproval(string Status, string? Reason);
