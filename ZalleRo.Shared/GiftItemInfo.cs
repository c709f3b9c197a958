namespace ZalleRo.Shared;

/// <summary>One gift item from the config. Price is stored in cents.</summary>
public sealed record GiftItemInfo(string ItemName, long PriceCents);
