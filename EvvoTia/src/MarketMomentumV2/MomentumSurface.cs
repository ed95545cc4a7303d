using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EvvoTia.MarketMomentumV2;

// A panel whose children are positioned by hand at the slots they were given;
// a collapsed or unplaced child is arranged to nothing.
internal sealed class MomentumSurface : Panel
{
    internal static readonly Size DefaultSize = new Size(170, 96);

    /// <summary>
    /// Called at the start of each arrange with the final size, so slots can be placed before the
    /// children are arranged.
    /// </summary>
    internal Action<Size> Relayout;

    readonly Dictionary<UIElement, Rect> _slots = new Dictionary<UIElement, Rect>();

    internal void Place(UIElement child, Rect slot) => _slots[child] = slot;
    internal void Unplace(UIElement child) => _slots.Remove(child);

    // Takes all the room offered, or the default size where the room is unbounded.
    protected override Size MeasureOverride(Size availableSize)
    {
        double width = double.IsInfinity(availableSize.Width) ? DefaultSize.Width : availableSize.Width;
        double height = double.IsInfinity(availableSize.Height) ? DefaultSize.Height : availableSize.Height;
        return new Size(width, height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        // Relayout comes first, so the slots used below are the ones for this size.
        Relayout?.Invoke(finalSize);
        foreach (UIElement child in InternalChildren)
        {
            // Children without a usable slot are still arranged, at zero size, so they take no
            // room and draw nothing.
            if (System.Windows.Visibility.Collapsed == child.Visibility
                || !_slots.TryGetValue(child, out var slot) || slot.IsEmpty || slot.Width < 0.5 || slot.Height < 0.5)
            {
                child.Arrange(new Rect(0, 0, 0, 0));
                continue;
            }
            child.Measure(slot.Size);
            child.Arrange(slot);
        }
        return finalSize;
    }
}
