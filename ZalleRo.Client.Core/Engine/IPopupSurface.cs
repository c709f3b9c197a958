/*
 * Shows image popups at given rectangles for a duration, counts visible ones, and closes all.
 */
using ZalleRo.Client.Core.Layout;

namespace ZalleRo.Client.Core.Engine;

public interface IPopupSurface
{
    int VisibleCount { get; }

    void ShowPopup(string imagePath, PopupRect rect, int onScreenMs);

    void CloseAll();
}
