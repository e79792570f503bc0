/*
 * Maps float values to colours through a precomputed palette. SetBasePoints takes colours at
 * positions between 0 and 1, clamps and sorts them, and fills the palette by fading linearly
 * between neighbouring points, holding the end colours beyond the outer points. Lookups scale a
 * value from min..max onto palette indices and blend the two nearest entries. Values below the
 * range, at or above max, and NaN take an end colour, and Invert swaps the ends. AdaptMinMax
 * yields a source with another range over the same points and palette.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace de.torriren.controls
{
    public class FadeColorSource : IColorSource
    {
        #region Constants

        private const int DEF_PALETTE_SIZE = 1024;

        #endregion

        #region Member Variables

        private readonly List<ColorBasePoint> basePoints;
        private readonly SchemeColor[] colorPalette;
        private readonly int paletteSize;

        /// <summary>
        /// Value range spread over the palette; it is 0 to 1 unless set through AdaptMinMax.
        /// </summary>
        private readonly float min;
        private readonly float max;

        #endregion

        #region Constructors

        public FadeColorSource(int paletteSize)
        {
            basePoints = new List<ColorBasePoint>();
            this.paletteSize = paletteSize;
            colorPalette = new SchemeColor[paletteSize];

            min = 0;
            max = 1;
        }

        /// <summary>
        /// The list and the palette array are shared by reference, so a later SetBasePoints on
        /// either instance recolours both. Invert is copied once and is independent afterwards.
        /// </summary>
        private FadeColorSource(FadeColorSource source, float min, float max)
        {
            basePoints = source.basePoints;
            paletteSize = source.paletteSize;
            colorPalette = source.colorPalette;
            Invert = source.Invert;

            this.min = min;
            this.max = max;
        }

        public FadeColorSource()
            : this(DEF_PALETTE_SIZE)
        { }

        #endregion

        #region Properties

        public IEnumerable<ColorBasePoint> BasePoints
        {
            get { return basePoints; }
        }

        public bool Invert { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Lookups only give meaningful colours after this has run; until then the palette entries
        /// keep their default values. Passing no points throws.
        /// </summary>
        public void SetBasePoints(params ColorBasePoint[] points)
        {
            basePoints.Clear();
            basePoints.AddRange(points);
            InitColorPalette();
        }

        public IColorSource AdaptMinMax(float newMin, float newMax)
        {
            return new FadeColorSource(this, newMin, newMax); 
        }

        private void InitColorPalette()
        {
            if (basePoints.Count == 0)
                throw new InvalidOperationException("Das Farbschema muss mindestens eine Farbe enthalten.");

            for (int i = 0; i < basePoints.Count; i++)
            {
                var bp = basePoints[i];
                // Positions outside 0..1 are clamped so that the palette indices computed from
                // them stay within the array.
                bp.Position = Math.Min(1, Math.Max(0, bp.Position));
                basePoints[i] = bp;
            }
            basePoints.Sort((p1, p2) => p1.Position.CompareTo(p2.Position));

            if (basePoints.Count == 1)
            {
                for (int i = 0; i < paletteSize; i++)
                    colorPalette[i] = basePoints[0].Color;
                return;
            }

            // With 1024 entries and points at 0.25 and 0.75, entries 0 to 255 take the first
            // colour. Entries 256 to 767 fade by (j - 256) / 512, from 0 to just under 1, and
            // entries 768 to 1023 take the last colour.
            for (int i = 0; i < (int)Math.Floor(basePoints[0].Position * paletteSize); i++)
                colorPalette[i] = basePoints[0].Color;

            for (int i = 0; i < basePoints.Count - 1; i++)
            {
                var f0 = basePoints[i];
                var f1 = basePoints[i + 1];
                int o = (int)Math.Floor(f0.Position * paletteSize);
                int q = (int)Math.Ceiling(f1.Position * paletteSize);
                // When two points share a position the range holds at most one entry, so the
                // colour jumps there.
                for (int j = o; j < q; j++)
                {
                    float v = (float)(j - o) / (float)(q - o);
                    colorPalette[j] = f0.Color.FadeColor(ref f1.Color, v);
                }
            }

            for (int i = (int)Math.Ceiling(basePoints[basePoints.Count - 1].Position * paletteSize); i < paletteSize; i++)
                colorPalette[i] = basePoints[basePoints.Count - 1].Color;
        }

        public void SetColorUInt32(float v, out uint target)
        {
            // If max does not exceed min, every non-NaN value lands in one of the next two
            // branches, so the division below never sees a zero or negative span.
            if (float.IsNaN(min) || float.IsNaN(max) || float.IsNaN(v))
            {
                target = colorPalette[Invert ? paletteSize - 1 : 0].ToUInt32();
            }
            else if (v < min)
            {
                target = colorPalette[Invert ? paletteSize - 1 : 0].ToUInt32();
            }
            else if (v >= max)
            {
                target = colorPalette[Invert ? 0 : paletteSize - 1].ToUInt32();
            }
            else
            {
                // With min 0, max 10 and 1024 entries, v = 2.5 normalises to 0.25 and scales to
                // 255.75. Entries 255 and 256 are then blended with weight 0.75 toward 256; with
                // Invert the position is 767.25.
                v = (v - min) / (max - min);
                if (Invert) v = 1 - v;
                v = v * (paletteSize - 1);
                int p1 = (int)Math.Floor(v);
                int p2 = (int)Math.Ceiling(v);
                target = p1 == p2
                    ? colorPalette[p1].ToUInt32()
                    : (colorPalette[p1].FadeColor(ref colorPalette[p2], v - p1)).ToUInt32();
            }
        }

        /// <summary>
        /// Same mapping as SetColorUInt32, producing the signed form of the palette colour.
        /// </summary>
        public void SetColorInt32(float v, out int target)
        {
            if (float.IsNaN(min) || float.IsNaN(max) || float.IsNaN(v))
            {
                target = colorPalette[Invert ? paletteSize - 1 : 0].ToInt32();
            }
            else if (v < min)
            {
                target = colorPalette[Invert ? paletteSize - 1 : 0].ToInt32();
            }
            else if (v >= max)
            {
                target = colorPalette[Invert ? 0 : paletteSize - 1].ToInt32();
            }
            else
            {
                v = (v - min) / (max - min);
                if (Invert) v = 1 - v;
                v = v * (paletteSize - 1);
                int p1 = (int)Math.Floor(v);
                int p2 = (int)Math.Ceiling(v);
                target = p1 == p2
                    ? colorPalette[p1].ToInt32()
                    : (colorPalette[p1].FadeColor(ref colorPalette[p2], v - p1)).ToInt32();
            }
        }

        /// <summary>
        /// Same mapping again, with the signed value handed to Color.FromArgb.
        /// </summary>
        public Color GetColor(float v)
        {
            if (float.IsNaN(min) || float.IsNaN(max) || float.IsNaN(v))
            {
                return Color.FromArgb(colorPalette[Invert ? paletteSize - 1 : 0].ToInt32());
            }
            else if (v < min)
            {
                return Color.FromArgb(colorPalette[Invert ? paletteSize - 1 : 0].ToInt32());
            }
            else if (v >= max)
            {
                return Color.FromArgb(colorPalette[Invert ? 0 : paletteSize - 1].ToInt32());
            }
            else
            {
                v = (v - min) / (max - min);
                if (Invert) v = 1 - v;
                v = v * (paletteSize - 1);
                int p1 = (int)Math.Floor(v);
                int p2 = (int)Math.Ceiling(v);
                return Color.FromArgb(p1 == p2
                    ? colorPalette[p1].ToInt32()
                    : (colorPalette[p1].FadeColor(ref colorPalette[p2], v - p1)).ToInt32());
            }
        }

        #endregion
    }
}
