using ZalleRo.Client.Core.Random;

namespace ZalleRo.Client.Core.Engine;

/// <summary>
/// Draws each image once per round in random order, then starts a new round.
/// </summary>
public sealed class ShuffleBag(IRandomSource rng)
{
    private IReadOnlyList<string> _items = [];
    private readonly List<string> _bag = new();

    /// <summary>Replaces the images and empties the bag, so the next draw starts a fresh round.</summary>
    public void Reset(IReadOnlyList<string> items)
    {
        _items = items.ToArray();
        _bag.Clear();
    }

    /// <summary>The next image, or null when there are none.</summary>
    public string? Next()
    {
        if (_items.Count == 0) return null;
        if (_bag.Count == 0)
        {
            // A Fisher-Yates shuffle of the whole list; the bag is drawn from its end.
            _bag.AddRange(_items);
            for (var i = _bag.Count - 1; i > 0; i--)
            {
                var j = rng.Next(0, i + 1);
                (_bag[i], _bag[j]) = (_bag[j], _bag[i]);
            }
        }

        var last = _bag[^1];
        _bag.RemoveAt(_bag.Count - 1);
        return last;
    }
}
