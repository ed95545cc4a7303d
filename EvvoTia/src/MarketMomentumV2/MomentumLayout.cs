/*
 * Turns a tile size, a text scale and the three cards' shares and texts into a MomentumPlan of
 * font sizes and rectangles, without touching any visual. Plan cleans the inputs, Choose picks
 * columns or rows, and PlanColumns or PlanRows then share the room out among margins, bars,
 * captions, footer and numbers. Every font size is snapped to the Rungs ladder through Rung and
 * RungBelow. Every text width comes from the measure function, so how far FitNumber, FitCaptions
 * and FitLabels step a size down depends on it. Stack then places each half's number and detail,
 * or leaves them empty.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EvvoTia.MarketMomentumV2;

// Lays out the three momentum cards for a tile of any size; a tile too small
// for a part leaves that part out instead of drawing it wrong.
public static class MomentumLayout
{
    /// <summary>
    /// Reference card: PlanColumns scales the caption by (barWidth / 45)^0.55 and the number by
    /// (barHeight / 36)^0.65, both starting from the 8.5 base.
    /// </summary>
    public const double CardText = 8.5;
    public const double CardBarWidth = 45.0;
    public const double CardBarHeight = 36.0;
    public const double CardGap = 7d;
    public const double CardCorner = 2d;

    // Columns when the tile is tall, rows when it is wide. The band between the
    // two holds whichever arrangement it is already in, so a tile being dragged
    // across the line one pixel at a time never changes its mind, and a tile that
    // has not been measured yet becomes columns.
    public static MomentumArrangement Choose(double width, double height, MomentumArrangement previous)
    {
        // The height test comes first, so a 500 by 60 tile is columns even though its ratio is
        // over 8.
        if (Sane(height) < MinRowsHeight) return MomentumArrangement.Columns;
        double ratio = Sane(width) / Sane(height);
        if (ratio >= RowsAbove) return MomentumArrangement.Rows;
        if (ratio <= ColumnsBelow) return MomentumArrangement.Columns;
        // Example: 400 by 120 has ratio 3.33, inside the band, so the previous arrangement is
        // returned unchanged.
        return previous;
    }

    /// <summary>
    /// Snaps down to the largest rung not above the target, with a small tolerance so 11.9999999999
    /// still counts as 12. Below 8, or NaN, gives 8, and anything over 96 gives 96. Example: 12.7
    /// gives 12, and 23 gives 22.
    /// </summary>
    public static double Rung(double target)
    {
        double size = Rungs[0];
        if (double.IsNaN(target)) return size;
        foreach (double rung in Rungs)
        {
            if (rung > target + 1e-9) break;
            size = rung;
        }
        return size;
    }

    /// <summary>
    /// A card half must be at least NumberNeeds times the number size tall before Stack draws the
    /// number, and PlanRows caps the number at barHeight / NumberNeeds.
    /// </summary>
    public const double NumberNeeds = 1.2941176470588236;
    /// <summary>
    /// These bound Choose's band; RowsAbove must stay above ColumnsBelow or the band disappears.
    /// </summary>
    public const double RowsAbove = 3.4;
    public const double ColumnsBelow = 2.9;
    public const double MinType = 8d;
    public const double FooterMinWidth = 220d;
    public const double FooterMinHeightColumns = 150d;
    public const double FooterMinHeightRows = 110d;
    const double MinBar = 16d;                 // below this the card collapses to nothing readable
    public const double MinRowsHeight = 64d;
    public const double DetailsFromNumberSize = 14d;  // detail labels appear once the number is 14

    /// <summary>
    /// Ascending ladder: Rung and RungBelow stop at the first rung past the target, so it must stay
    /// sorted, and its first entry is the floor both return.
    /// </summary>
    static readonly double[] Rungs = { 8, 8.5, 9, 9.5, 10, 11, 12, 13, 14, 15, 16, 18, 20, 22, 24, 26, 28, 32, 36, 40, 44, 48, 56, 64, 72, 80, 96 };

    /// <summary>
    /// Largest rung strictly below size, so 14 gives 13 and 13.5 gives 13. At or below 8 it returns
    /// 8, so the step-down loops test for the floor themselves to stop.
    /// </summary>
    public static double RungBelow(double size)
    {
        double below = Rungs[0];
        foreach (double rung in Rungs)
        {
            if (rung >= size - 1e-9) break;
            below = rung;
        }
        return below;
    }

    public static MomentumPlan Plan(MomentumLayoutInput input)
    {
        if (input == null) throw new ArgumentNullException(nameof(input));
        double width = Sane(input.Width);
        double height = Sane(input.Height);
        // A scale outside 0.6 to 3 is clamped, and NaN, zero or negative means 1.
        double scale = Clamp(double.IsNaN(input.TextScale) || input.TextScale <= 0 ? 1d : input.TextScale, 0.6, 3d);
        // The measure takes text, size and a flag, true for card numbers and false for captions
        // and details, and returns a width.
        Func<string, double, bool, double> measure = input.Measure ?? MomentumLayoutInput.EstimateWidth;

        var plan = MomentumArrangement.Columns == Choose(width, height, input.Previous)
            ? PlanColumns(input, width, height, scale, measure)
            : PlanRows(input, width, height, scale, measure);
        return plan;
    }

    static MomentumPlan PlanColumns(MomentumLayoutInput input, double width, double height,
        double scale, Func<string, double, bool, double> measure)
    {
        var plan = new MomentumPlan { Arrangement = MomentumArrangement.Columns, Width = width, Height = height, CaptionsCentered = true };

        // Example for 300 wide: margin 18, content 264, gap about 12.4, and each of the three bars
        // about 79.7 wide.
        double margin = Clamp(0.06 * width, 4, 40);
        double topMargin = Clamp(0.07 * height, 4, CardBarHeight);
        double contentWidth = Math.Max(1, width - 2 * margin);

        double gap = Clamp(0.047 * contentWidth, 2, 40);
        double barWidth = Math.Max(1, (contentWidth - 2 * gap) / 3);        // two gaps between the three cards

        double captionGap = Clamp(0.012 * height, 2, 4);
        double numberGap = Clamp(0.04 * height, 3, MinBar);
        double captionTop = topMargin + captionGap;
        double barTop = captionTop + numberGap;

        // For a 79.7 bar at scale 1, 8.5 * (79.7 / 45)^0.55 is about 11.6, which snaps to rung 11.
        double caption = Rung(CardText * scale * Math.Pow(barWidth / CardBarWidth, 0.55));
        // FitCaptions may lower the caption by rungs or switch to the short set; null means
        // neither set fits at 8 within the bar width less 2.
        var captions = FitCaptions(barWidth - 2, ref caption, measure);
        bool captioned = captions != null;

        bool footer = input.HasFooter && width >= FooterMinWidth && height >= FooterMinHeightColumns;

        // Where the cards get too short the footer goes first, then the captions;
        // once the number is known the captions may drop a rung once to suit it.
        double barHeight;
        double number, footerSize, gauge, below, lineHeight, footerGap;
        double detail;
        // Pass 0 fits with the starting caption. If the resulting number suits a smaller caption,
        // pass 1 repeats the fit once with it, keeping any footer or captions pass 0 dropped.
        for (int pass = 0; ; pass++)
        {
            // The footer size follows the caption, held between 9 and 14 times the scale.
            footerSize = Rung(Clamp(caption, 9 * scale, DetailsFromNumberSize * scale));
            for (; ; )
            {
                gauge = captioned ? Math.Ceiling(caption * 1.3) : 0;
                below = captioned ? Clamp(0.03 * height, 2, 10) : 0;
                lineHeight = footer ? Math.Ceiling(footerSize * 1.45) : 0;
                footerGap = footer ? Clamp(0.03 * height, 4, 12) : 0;

                // The bar gets what is left after both margins, the caption line and its gap, the
                // footer and its gap, and the strip above barTop.
                barHeight = height - topMargin - lineHeight - footerGap - gauge - below - barTop;
                if (barHeight >= MinBar || (!footer && !captioned))
                    break;
                if (footer)
                {
                    footer = false;
                    continue;
                }
                captioned = false;
            }
            // When dropping both still leaves less, the bar is kept 2 high so later rectangles
            // never get a negative height.
            barHeight = Math.Max(barHeight, 2);
            // The number target is the height-scaled size, capped at 34% of the width and at the
            // height over 2.6. Example: a 100 tall, 80 wide bar gives about 16.5, under the caps
            // 27.2 and 38.5, and FitNumber snaps it to 16 if "100%" fits in 76.
            number = FitNumber(Math.Min(CardText * scale * Math.Pow(barHeight / CardBarHeight, 0.65),
                Math.Min(0.34 * barWidth, barHeight / 2.6)), barWidth - 4, measure);
            if (pass > 0 || !captioned || number <= 0) break;
            // Continuing the example, 16 * 0.62 is 9.92, which snaps to 9.5; that is under a
            // caption of 11, so a second pass runs.
            double smaller = Rung(Math.Max(number * 0.62, CardText * scale));
            if (smaller >= caption) break;
            caption = smaller;
        }

        plan.CaptionSize = captioned ? caption : 0;
        plan.NumberSize = number;
        plan.DetailSize = detail = DetailFor(number, scale);
        plan.FooterSize = footer ? footerSize : 0;
        plan.Corner = Clamp(0.045 * barWidth, 2, 10);
        // The gauge strip runs across the content just under the top margin, as tall as
        // captionGap.
        plan.Gauge = new Rect(margin, topMargin, contentWidth, captionGap);
        if (footer) plan.Footer = new Rect(margin, height - topMargin - lineHeight, contentWidth, lineHeight);

        for (int index = 0; index < 3; index++)
        {
            double left = margin + index * (barWidth + gap);
            var bar = new MomentumBarPlan();
            bar.Bar = new Rect(left, barTop, barWidth, barHeight);
            double share = ShareOf(input, index, out bool known);
            bar.Known = known;

            // Gain fills the top share of the bar and loss the rest below, so an unknown share
            // splits it half and half.
            double gainHeight = barHeight * share;
            bar.Gain = new Rect(left, barTop, barWidth, gainHeight);
            bar.Loss = new Rect(left, barTop + gainHeight, barWidth, barHeight - gainHeight);

            Stack(bar.Gain, number, detail, Text(input.GainText, index, known), Detail(input.GainDetail, index), measure,
                out bar.GainNumber, out bar.GainDetail);
            Stack(bar.Loss, number, detail, Text(input.LossText, index, known), Detail(input.LossDetail, index), measure,
                out bar.LossNumber, out bar.LossDetail);

            if (captioned)
            {
                bar.Caption = captions[index];
                // Captions sit under the bar, after the below gap, in a slot as tall as the
                // caption line.
                bar.CaptionSlot = new Rect(left, barTop + barHeight + below, barWidth, gauge);
            }
            plan.Bars[index] = bar;
        }
        return plan;
    }

    static MomentumPlan PlanRows(MomentumLayoutInput input, double width, double height,
        double scale, Func<string, double, bool, double> measure)
    {
        var plan = new MomentumPlan { Arrangement = MomentumArrangement.Rows, Width = width, Height = height, CaptionsCentered = false };

        double margin = Clamp(0.06 * width, 4, 40);
        double topMargin = Clamp(0.07 * height, 4, CardBarHeight);
        double contentWidth = Math.Max(1, width - 2 * margin);

        double captionGap = Clamp(0.012 * height, 2, 4);
        double numberGap = Clamp(0.04 * height, 3, MinBar);
        double captionTop = topMargin + captionGap;
        double barTop = captionTop + numberGap;
        // Example for 600 by 120: margin 36, top margin 8.4, barTop 15.2, card gap 4.2.
        double cardGap = Clamp(0.035 * height, 3, 18);

        bool footer = input.HasFooter && width >= FooterMinWidth && height >= FooterMinHeightRows;
        // The footer size follows the tile height here: 6% of 120 is 7.2, raised to 9.
        double footerSize = Rung(Clamp(height * 0.06, 9 * scale, DetailsFromNumberSize * scale));
        double barHeight, gauge, lineHeight;
        for (; ; )
        {
            lineHeight = footer ? Math.Ceiling(footerSize * 1.45) : 0;
            // In this method gauge holds the gap above the footer.
            gauge = footer ? Clamp(0.03 * height, 4, 12) : 0;
            // The three bars share what is left after margins, footer, footer gap and the two gaps
            // between cards. In the example with a footer, (120 - 8.4 - 14 - 4 - 15.2 - 8.4) / 3
            // is about 23.3.
            barHeight = (height - topMargin - lineHeight - gauge - barTop - 2 * cardGap) / 3;
            if (barHeight >= MinBar || !footer) break;
            footer = false;
        }
        barHeight = Math.Max(barHeight, 2);

        // 40% of the bar height, kept between 8.5 and 48 times the scale, but never more than
        // Stack's NumberNeeds test allows. The example gives about 9.3.
        double number = Math.Min(Clamp(barHeight * 0.40, CardText * scale, 48 * scale), barHeight / NumberNeeds);
        // Labels start from 85% of the number or 34% of the bar height, whichever is larger, held
        // between 8.5 and 26 times the scale.
        double caption = Rung(Clamp(Math.Max(number * 0.85, barHeight * 0.34), CardText * scale, 26 * scale));
        // Labels, with their gap, may take at most 28% of the content width; if none fit, the bars
        // take the whole width.
        var labels = FitLabels(0.28 * contentWidth, ref caption, measure);
        bool labelled = labels != null;
        double labelWidth = labelled ? Math.Ceiling(Widest(labels, caption, measure)) + Math.Max(8d, caption * 0.8) : 0;

        double barLeft = margin + labelWidth;
        double barWidth = Math.Max(1, contentWidth - labelWidth);

        // The number is refitted so "100%" fits in a fifth of the bar width, possibly becoming 0.
        number = FitNumber(number, 0.20 * barWidth, measure);
        plan.CaptionSize = labelled ? caption : 0;
        plan.NumberSize = number;
        plan.DetailSize = DetailFor(number, scale);
        plan.FooterSize = footer ? footerSize : 0;
        plan.Corner = Clamp(0.12 * barHeight, 2, 10);
        plan.Gauge = new Rect(margin, topMargin, contentWidth, captionGap);
        if (footer) plan.Footer = new Rect(margin, height - topMargin - lineHeight, contentWidth, lineHeight);

        for (int index = 0; index < 3; index++)
        {
            double top = barTop + index * (barHeight + cardGap);
            var bar = new MomentumBarPlan();
            bar.Bar = new Rect(barLeft, top, barWidth, barHeight);
            double share = ShareOf(input, index, out bool known);
            bar.Known = known;

            // Gain runs from the left for its share of the width, and loss fills the rest to the
            // right.
            double gainWidth = barWidth * share;
            bar.Gain = new Rect(barLeft, top, gainWidth, barHeight);
            bar.Loss = new Rect(barLeft + gainWidth, top, barWidth - gainWidth, barHeight);

            Stack(bar.Gain, number, plan.DetailSize, Text(input.GainText, index, known), Detail(input.GainDetail, index), measure,
                out bar.GainNumber, out bar.GainDetail);
            Stack(bar.Loss, number, plan.DetailSize, Text(input.LossText, index, known), Detail(input.LossDetail, index), measure,
                out bar.LossNumber, out bar.LossDetail);

            if (labelled)
            {
                bar.Caption = labels[index];
                // Each label fills the column left of its bar at the bar's full height.
                bar.CaptionSlot = new Rect(margin, top, labelWidth, barHeight);
            }
            plan.Bars[index] = bar;
        }
        return plan;
    }

    static double ShareOf(MomentumLayoutInput input, int index, out bool known)
    {
        // Missing, NaN, infinite or out-of-range shares count as unknown and draw as an even
        // split.
        double value = input.Share != null && index < input.Share.Length ? input.Share[index] : double.NaN;
        known = !double.IsNaN(value) && !double.IsInfinity(value) && value >= 0 && value <= 1;
        return known ? value : 0.5;
    }

    static string Text(string[] texts, int index, bool known)
    {
        // An unknown share shows "--" on both halves; a known one with no text shows "100%".
        if (!known) return "--";
        string value = texts != null && index < texts.Length ? texts[index] : null;
        return string.IsNullOrEmpty(value) ? "100%" : value;
    }

    static string Detail(string[] texts, int index) =>
        texts != null && index < texts.Length ? texts[index] : null;

    // From the top rung down to 8. A number that will not fit at that size is
    // not drawn.
    static double FitNumber(double target, double room, Func<string, double, bool, double> measure)
    {
        // The negated test also rejects NaN, and targets from 7.6 up to 8 snap to the 8 rung.
        if (!(target >= 7.6)) return 0;
        double size = Rung(target);
        while (measure("100%", size, true) > room && size > 8) size = RungBelow(size);
        // If "100%" is still too wide at 8, the result is 0 and no number is drawn.
        return measure("100%", size, true) <= room ? size : 0;
    }

    static double DetailFor(double numberSize, double scale)
    {
        // Details appear once the number reaches 14: 55% of the number, at least 10 times the
        // scale, but no more than 80% of it or 20 times the scale. At scale 1, number 16 gives 10,
        // and 32 gives 17.6, snapped to 16.
        if (numberSize < DetailsFromNumberSize) return 0;
        return Rung(Math.Min(Math.Max(10 * scale, numberSize * 0.55), Math.Min(20 * scale, numberSize * 0.8)));
    }

    static string[] FitCaptions(double room, ref double size, Func<string, double, bool, double> measure)
    {
        // Full captions are tried first from the starting size down to MinType, then the short set
        // from the same start; on success size keeps the fitted value.
        var keep = size;
        foreach (var setName in new[] { MomentumText.Captions, MomentumText.ShortCaptions })
        {
            size = keep;
            for (; ; )
            {
                if (Widest(setName, size, measure) <= room) return setName;
                if (size <= MinType) break;
                size = RungBelow(size);
            }
        }
        size = keep;
        return null;   // no set reads over the floor; nothing is drawn
    }

    static string[] FitLabels(double room, ref double size, Func<string, double, bool, double> measure)
    {
        // The same search as FitCaptions, but the room must also hold the gap between label and
        // bar.
        var keep = size;
        foreach (var setName in new[] { MomentumText.Captions, MomentumText.ShortCaptions })
        {
            size = keep;
            for (; ; )
            {
                double wider = Widest(setName, size, measure) + Math.Max(8d, size * 0.8);   // label and the gap before the cards
                if (wider <= room) return setName;
                if (size <= MinType) break;
                size = RungBelow(size);
            }
        }
        size = keep;
        return null;
    }

    static double Widest(string[] set, double size, Func<string, double, bool, double> measure)
    {
        double widest = 0;
        foreach (string text in set) widest = Math.Max(widest, measure(text, size, false));
        return widest;
    }

    // Places the number, and the detail under it where there is room, centred in
    // one half of a card; where the number does not fit nothing is placed.
    static void Stack(Rect half, double numberSize, double detailSize, string numberText, string detailText,
        Func<string, double, bool, double> measure, out Rect numberSlot, out Rect detailSlot)
    {
        numberSlot = Rect.Empty;
        detailSlot = Rect.Empty;
        // A zero number size, which is how FitNumber's failure arrives, places nothing.
        if (numberSize <= 0 || half.Width <= 0 || half.Height <= 0) return;

        // Example: a 16 number needs a half at least about 20.7 tall.
        if (half.Height < numberSize * NumberNeeds) return;
        if (measure(numberText, numberSize, true) > half.Width - 2) return;      // the digits have to fit across

        double lineHeight = numberSize * 1.25;
        // The detail is left out, but the number kept, when it is missing, sized 0, too tall to
        // fit under the number, or wider than the half less 6.
        if (string.IsNullOrEmpty(detailText) || detailSize <= 0
            || half.Height < numberSize * NumberNeeds + detailSize * 1.6 || measure(detailText, detailSize, false) > half.Width - 6)
        {
            numberSlot = new Rect(half.X, half.Y + (half.Height - lineHeight) / 2, half.Width, lineHeight);
            return;
        }

        // Number and detail centred together as one block.
        double detailLine = detailSize * 1.25;
        double between = numberSize * 0.15;
        // Example: number 16 and detail 10 give 20 + 2.4 + 12.5 = 34.9, so in a half 60 tall the
        // block starts 12.55 below its top.
        double block = lineHeight + between + detailLine;
        double top = half.Y + (half.Height - block) / 2;
        numberSlot = new Rect(half.X, top, half.Width, lineHeight);
        detailSlot = new Rect(half.X, top + lineHeight + between, half.Width, detailLine);
    }

    /// <summary>
    /// Any non-finite size or one under 1 becomes 1, so the ratios and percentages above never
    /// divide by zero.
    /// </summary>
    static double Sane(double value) => double.IsNaN(value) || double.IsInfinity(value) || value < 1 ? 1 : value;
    /// <summary>
    /// When low exceeds high, values below low get low and all others get high.
    /// </summary>
    static double Clamp(double value, double low, double high) => value < low ? low : (value > high ? high : value);
}
