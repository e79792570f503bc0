/*
 * Holds a fixed catalogue of 16 RGB color spaces, each a ColorTransform that pairs a matrix into
 * XYZ with one back out of it. Callers can enumerate the catalogue or look up an entry by
 * ColorSpaces value. The raw matrices are private static arrays wrapped by the public
 * ColorTransform fields, and each construction calls CalcNorm here to set that transform's Norm.
 * The helpers treat a 3×3 array so that output j is the input vector dotted with column j;
 * MultiplyMatrix, its clipped variant and CalcNorm all share this convention. GetNormalizedMatrix
 * returns scaled copies and leaves the stored arrays untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoltaNor.Lib.Imaging.ColorModel
{
    internal static class XyzTransformations
    {
        /// <summary>
        /// An iterator: each enumeration starts over and yields the same 16 shared instances in
        /// this fixed order, which is also the search order used by GetTransformation.
        /// </summary>
        public static IEnumerable<ColorTransform> Transformations
        {
            get
            {
                yield return sRGB_D50;
                yield return sRGB_D65;
                yield return AdobeRGB1998_D50;
                yield return AdobeRGB1998_D65;
                yield return AppleRGB_D50;
                yield return AppleRGB_D65;
                yield return CIE_D50;
                yield return CIE_E;
                yield return ECI_D50;
                yield return WideGamut_D50;
                yield return ProPhoto_D50;
                yield return ColorMatch_D50;
                yield return PAL_SECAM_D50;
                yield return PAL_SECAM_D65;
                yield return NTSC_D50;
                yield return NTSC_C;
            }
        }

        /// <summary>
        /// Linear scan that returns the first transform whose ColorSpace equals space; when none
        /// matches it throws KeyNotFoundException rather than returning null.
        /// </summary>
        public static ColorTransform GetTransformation(ColorSpaces space)
        {
            // Each call re-enumerates the iterator, costing at most 16 comparisons.
            foreach (var trafo in Transformations)
            {
                if (trafo.ColorSpace == space)
                    return trafo;
            }

            throw new KeyNotFoundException();
        }

        #region From RGB To XYZ Mapping

        #region RGB to XYZ D50

        /// <summary>
        /// Each FROM_ array is the first argument of its ColorTransform constructor below and so
        /// determines that transform's Norm. Under MultiplyMatrix, rows are indexed by input
        /// component and columns by output component.
        /// </summary>
        private static readonly float[,] FROM_AdobeRGB1998_D50 = new[,] {{0.6097559f, 0.2052401f , 0.1492240f},
                                                                         {0.3111242f, 0.6256560f , 0.0632197f},
                                                                         {0.0194811f, 0.0608902f , 0.7448387f}};

        private static readonly float[,] FROM_AppleRGB_D50 = new[,] {{0.4755678f, 0.3396722f , 0.1489800f},
                                                                     {0.2551812f, 0.6725693f, 0.0722496f},
                                                                     {0.0184697f, 0.1133771f, 0.6933632f}};

        /// <summary>
        /// Entries may be negative, as m[2, 0] is here, so non-negative input can give a negative
        /// output. For example, (0, 0, 1) gives a first output of -0.0012563; MultiplyMatrixClipped
        /// is the variant that bounds such results.
        /// </summary>
        private static readonly float[,] FROM_CIE_D50 = new[,] {{0.4868870f, 0.3062984f, 0.1710347f},
                                                                {0.1746583f, 0.8247541f, 0.0005877f},
                                                                {-0.0012563f, 0.0169832f, 0.8094831f}};

        private static readonly float[,] FROM_ECI_D50 = new[,] {{0.6502043f, 0.1780774f, 0.1359384f},
                                                                {0.3202499f, 0.6020711f, 0.0776791f},
                                                                {0f, 0.067839f, 0.7573710f}};

        private static readonly float[,] FROM_NTSC_D50 = new[,] {{0.6343706f, 0.1852204f, 0.1446290f},
                                                                 {0.3109496f, 0.5915984f, 0.0974520f},
                                                                 {-0.0011817f, 0.0555518f, 0.7708399f}};

        private static readonly float[,] FROM_PAL_SECAM_D50 = new[,] {{0.4552773f, 0.3675500f , 0.1413926f},
                                                                      {0.2323025f, 0.7077956f, 0.0599019f},
                                                                      {0.0145457f, 0.1049154f, 0.7057489f}};

        /// <summary>
        /// Its last row is 0, 0, 0.82521, so the third input component feeds only the third output.
        /// For example, (0, 0, 1) maps to (0, 0, 0.82521).
        /// </summary>
        private static readonly float[,] FROM_ProPhoto_D50 = new[,] {{0.7976749f, 0.1351917f, 0.0313534f},
                                                                     {0.2880402f, 0.7118741f, 0.0000857f},
                                                                     {0.0000000f, 0.0000000f, 0.8252100f}};

        private static readonly float[,] FROM_sRGB_D50 = new[,] {{0.4360747f, 0.3850649f , 0.1430804f},
                                                                 {0.2225045f, 0.7168786f, 0.0606169f},
                                                                 {0.0139322f, 0.0971045f, 0.7141733f}};

        private static readonly float[,] FROM_WideGamut_D50 = new[,] {{0.7161046f, 0.1009296f, 0.1471858f},
                                                                      {0.2581874f, 0.7249378f, 0.0168748f},
                                                                      {0.0000000f, 0.0517813f, 0.7734287f}};

        #endregion RGB to XYZ D50

        #region RGB to XYZ D65

        /// <summary>
        /// Region grouping has no effect on use; each array is tied to its ColorTransform only by
        /// name in the field initializers further down.
        /// </summary>
        private static readonly float[,] FROM_AdobeRGB1998_D65 = new[,] {{0.5767309f, 0.1855540f, 0.1881852f},
                                                                         {0.2973769f, 0.6273491f, 0.0752741f},
                                                                         {0.0270343f, 0.0706872f, 0.9911085f}};

        private static readonly float[,] FROM_AppleRGB_D65 = new[,] {{0.4497288f, 0.3162486f, 0.1844926f},
                                                                     {0.2446525f, 0.6720283f, 0.0833192f},
                                                                     {0.0251848f, 0.1411824f, 0.9224628f}};

        private static readonly float[,] FROM_sRGB_D65 = new[,] {{0.4124564f, 0.3575761f, 0.1804375f},
                                                                 {0.2126729f, 0.7151522f, 0.0721750f},
                                                                 {0.0193339f, 0.1191920f, 0.9503041f}};

        private static readonly float[,] FROM_PAL_SECAM_D65 = new[,] {{0.4306190f , 0.3415419f , 0.1783091f},
                                                                      {0.2220379f, 0.7066384f, 0.0713236f},
                                                                      {0.0201853f, 0.1295504f, 0.9390944f}};

        private static readonly float[,] FROM_ColorMatch_D50 = new[,] {{0.5093439f, 0.3209071f , 0.1339691f},
                                                                       {0.2748840f, 0.6581315f , 0.0669845f},
                                                                       {0.0242545f, 0.1087821f , 0.6921735f}};

        #endregion RGB to XYZ D65

        #region RGB to XYZ E

        private static readonly float[,] FROM_CIE_E = new[,] {{0.4887180f, 0.3106803f, 0.2006017f},
                                                              {0.1762044f, 0.8129847f, 0.0108109f},
                                                              {0.0000000f, 0.0102048f, 0.9897952f}};

        /// <summary>
        /// The column sums here are 0.9058073, 0.8261958 and 1.4310568, so CalcNorm gives NTSC_C a
        /// Norm of 1.4310568.
        /// </summary>
        private static readonly float[,] FROM_NTSC_C = new[,] {{0.6068909f, 0.1735011f, 0.2003480f},
                                                               {0.2989164f, 0.5865990f, 0.1144845f},
                                                               {0.0000000f, 0.0660957f, 1.1162243f}};

        #endregion RGB to XYZ E

        #endregion From RGB To XYZ Mapping

        #region From XYZ To RGB Mapping

        #region XYZ to RGB D50

        /// <summary>
        /// Each TO_ array is the second constructor argument and is stored as
        /// ColorTransform.ToMatrix; unlike the FROM_ arrays, these play no part in Norm.
        /// </summary>
        private static readonly float[,] TO_AdobeRGB1998_D50 = new[,] {{1.9624274f, -0.6105343f, -0.3413404f},
                                                                       {-0.9787684f, 1.9161415f, 0.0334540f},
                                                                       {0.0286869f, -0.1406752f, 1.3487655f}};

        private static readonly float[,] TO_AppleRGB_D50 = new[,] {{2.8510695f, -1.3605261f, -0.4708281f},
                                                                   {-1.0927680f, 2.034887f, 0.0227598f},
                                                                   {0.1027403f, -0.2964984f, 1.4510659f}};

        private static readonly float[,] TO_CIE_D50 = new[,] {{2.3638082f, -0.8676030f, -0.4988161f},
                                                              {-0.5005940f, 1.3962369f, 0.1047562f},
                                                              {0.0141712f, -0.0306400f, 1.2323842f}};

        private static readonly float[,] TO_ECI_D50 = new[,] {{1.7827618f, -0.4969847f, -0.2690101f},
                                                              {-0.9593623f, 1.9477962f, -0.0275807f},
                                                              {0.0859317f, -0.1744674f, 1.3228273f}};

        private static readonly float[,] TO_NTSC_D50 = new[,] {{1.8464881f, -0.5521299f, -0.2766458f},
                                                               {-0.9826630f, 2.0044756f, -0.0690396f},
                                                               {0.0736477f, -0.1453020f, 1.3018376f}};

        private static readonly float[,] TO_PAL_SECAM_D50 = new[,] {{2.9603944f, -1.4678519f, -0.4685105f},
                                                                    {-0.9787684f, 1.9161415f, 0.0334540f},
                                                                    {0.0844874f, -0.2545973f, 1.4216174f}};

        /// <summary>
        /// Its last row also keeps the first two outputs independent of the third input; (0, 0, 1)
        /// maps to (0, 0, 1.2118129).
        /// </summary>
        private static readonly float[,] TO_ProPhoto_D50 = new[,] {{1.3459433f, -0.2556075f, -0.0511118f},
                                                                   {-0.5445989f, 1.5081673f, 0.0205351f},
                                                                   {0.0000000f, 0.0000000f, 1.2118129f}};

        private static readonly float[,] TO_sRGB_D50 = new[,] {{3.133856f, -1.6168667f, -0.4906146f},
                                                               {-0.9787684f, 1.9161415f, 0.0334540f},
                                                               {0.0719453f, -0.2289914f, 1.4052427f}};

        private static readonly float[,] TO_WideGamut_D50 = new[,] {{1.4628067f, -0.1840623f, -0.2743606f},
                                                                    {-0.5217933f, 1.4472381f, 0.0677227f},
                                                                    {0.0349342f, -0.0968930f, 1.2884100f}};

        #endregion XYZ to RGB D50

        #region XYZ to RGB D65

        private static readonly float[,] TO_AdobeRGB1998_D65 = new[,] {{2.0413690f, -0.5649464f, -0.3446944f},
                                                                       {-0.9692660f, 1.8760108f, 0.0415560f},
                                                                       {0.0134474f, -0.1183897f, 1.0154096f}};

        private static readonly float[,] TO_AppleRGB_D65 = new[,] {{2.9515374f, -1.2894115f, -0.4738445f},
                                                                   {-1.0851094f, 1.9908566f, 0.0372026f},
                                                                   {0.0854934f, -0.2694964f, 1.0912975f}};

        private static readonly float[,] TO_sRGB_D65 = new[,] {{3.2404542f, -1.5371385f, -0.4985314f},
                                                               {-0.9692660f, 1.8760108f, 0.0415560f},
                                                               {0.0556434f, -0.2040259f, 1.0572252f}};

        private static readonly float[,] TO_PAL_SECAM_D65 = new[,] {{3.0628972f, -1.393179f, -0.4757517f},
                                                                    {-0.9692660f, 1.8760108f, 0.0415560f},
                                                                    {0.0678775f, -0.2288548f, 1.0693490f}};

        private static readonly float[,] TO_ColorMatch_D50 = new[,] {{2.6422875f, -1.2234270f, -0.3930143f},
                                                                     {-1.1119763f, 2.0590184f, 0.0159614f},
                                                                     {0.0821699f, -0.2807254f, 1.4559877f}};

        #endregion XYZ to RGB D65

        #region XYZ to RGB C & E

        private static readonly float[,] TO_CIE_E = new[,] {{2.3706744f, -0.9000405f, -0.4706338f},
                                                            {-0.5138850f, 1.4253036f, 0.0885814f},
                                                            {0.0052982f, -0.0146949f, 1.0093968f}};

        private static readonly float[,] TO_NTSC_C = new[,] {{1.9099962f, -0.5324542f, -0.2882091f},
                                                             {-0.9846663f, 1.9991710f, -0.0283082f},
                                                             {0.0583056f, -0.1183781f, 0.8975535f}};

        #endregion XYZ to RGB C & E

        #endregion From XYZ To RGB Mapping

        #region RGB Spaces

        /// <summary>
        /// These initializers must stay below every matrix field. Static readonly fields initialize
        /// in textual order, so moving one above its arrays would pass null, and CalcNorm would
        /// throw a NullReferenceException inside the type initializer.
        /// </summary>
        public static readonly ColorTransform AdobeRGB1998_D65 = new ColorTransform(ColorSpaces.AdobeRGB_D65, "Adobe-RGB 1998 (D65)", FROM_AdobeRGB1998_D65, TO_AdobeRGB1998_D65);

        public static readonly ColorTransform AppleRGB_D65 = new ColorTransform(ColorSpaces.AppleRGB_D65, "Apple-RGB (D65)", FROM_AppleRGB_D65, TO_AppleRGB_D65);

        /// <summary>
        /// For this pair the stored Norm is 1.2029166: the columns of FROM_sRGB_D65 sum to
        /// 0.6444632, 1.1919203 and 1.2029166, and CalcNorm takes the largest.
        /// </summary>
        public static readonly ColorTransform sRGB_D65 = new ColorTransform(ColorSpaces.sRGB_D65, "s-RGB (D65)", FROM_sRGB_D65, TO_sRGB_D65);

        public static readonly ColorTransform PAL_SECAM_D65 = new ColorTransform(ColorSpaces.PAL_SECAM_D65, "PAL/SECAM (D65)", FROM_PAL_SECAM_D65, TO_PAL_SECAM_D65);

        public static readonly ColorTransform ColorMatch_D50 = new ColorTransform(ColorSpaces.ColorMatch_D50, "ColorMatch (D50)", FROM_ColorMatch_D50, TO_ColorMatch_D50);

        public static readonly ColorTransform ECI_D50 = new ColorTransform(ColorSpaces.ECI_D50, "ECI-RGB (D50)", FROM_ECI_D50, TO_ECI_D50);

        public static readonly ColorTransform ProPhoto_D50 = new ColorTransform(ColorSpaces.ProPhoto_D50, "ProPhoto-RGB (D50)", FROM_ProPhoto_D50, TO_ProPhoto_D50);

        public static readonly ColorTransform WideGamut_D50 = new ColorTransform(ColorSpaces.WideGamut_D50, "WideGamut-RGB (D50)", FROM_WideGamut_D50, TO_WideGamut_D50);

        public static readonly ColorTransform AdobeRGB1998_D50 = new ColorTransform(ColorSpaces.AdobeRGB_D50, "Adobe-RGB 1998 (D50)", FROM_AdobeRGB1998_D50, TO_AdobeRGB1998_D50);

        public static readonly ColorTransform AppleRGB_D50 = new ColorTransform(ColorSpaces.AppleRGB_D50, "Apple-RGB (D50)", FROM_AppleRGB_D50, TO_AppleRGB_D50);

        public static readonly ColorTransform CIE_D50 = new ColorTransform(ColorSpaces.CIE_RGB_D50, "CIE-RGB (D50)", FROM_CIE_D50, TO_CIE_D50);

        public static readonly ColorTransform NTSC_D50 = new ColorTransform(ColorSpaces.NTSC_D50, "NTSC (D50)", FROM_NTSC_D50, TO_NTSC_D50);

        public static readonly ColorTransform PAL_SECAM_D50 = new ColorTransform(ColorSpaces.PAL_SECAM_D50, "PAL/SECAM (D50)", FROM_PAL_SECAM_D50, TO_PAL_SECAM_D50);

        public static readonly ColorTransform sRGB_D50 = new ColorTransform(ColorSpaces.sRGB_D50, "s-RGB (D50)", FROM_sRGB_D50, TO_sRGB_D50);

        public static readonly ColorTransform CIE_E = new ColorTransform(ColorSpaces.CIE_RGB_E, "CIE-RGB (E)", FROM_CIE_E, TO_CIE_E);

        /// <summary>
        /// Transformations yields all sixteen of these fields; a new field becomes reachable
        /// through GetTransformation only once it is also yielded there.
        /// </summary>
        public static readonly ColorTransform NTSC_C = new ColorTransform(ColorSpaces.NTSC_C, "NTSC (C)", FROM_NTSC_C, TO_NTSC_C);

        #endregion RGB Spaces


        #region Helper Methods

        /// <summary>
        /// Multiplies by the all-ones vector, so each output is a column sum, and returns the
        /// largest of the three; a matrix whose columns all sum to 1 gives 1.
        /// </summary>
        public static float CalcNorm(float[,] m)
        {
            float x, y, z;
            MultiplyMatrix(m, 1f, 1f, 1f, out x, out y, out z);
            return Math.Max(Math.Max(x, y), z);
        }

        /// <summary>
        /// Same product as MultiplyMatrix with each output clamped into [min, max]; for example, a
        /// raw 1.3 with min 0 and max 1 becomes 1. If min exceeds max, every output equals max,
        /// because the upper bound is applied last.
        /// </summary>
        public static void MultiplyMatrixClipped(float[,] m, float min, float max, float x0, float x1, float x2, out float y0, out float y1, out float y2)
        {
            y0 = Math.Min(max, Math.Max(min, x0 * m[0, 0] + x1 * m[1, 0] + x2 * m[2, 0]));
            y1 = Math.Min(max, Math.Max(min, x0 * m[0, 1] + x1 * m[1, 1] + x2 * m[2, 1]));
            y2 = Math.Min(max, Math.Max(min, x0 * m[0, 2] + x1 * m[1, 2] + x2 * m[2, 2]));
        }

        /// <summary>
        /// Output j is x0·m[0,j] + x1·m[1,j] + x2·m[2,j], so the first index selects the input
        /// component. For example, FROM_sRGB_D65 with input (1, 0, 0) returns its first row:
        /// 0.4124564, 0.3575761, 0.1804375. An array smaller than 3×3 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static void MultiplyMatrix(float[,] m, float x0, float x1, float x2, out float y0, out float y1, out float y2)
        {
            y0 = x0 * m[0, 0] + x1 * m[1, 0] + x2 * m[2, 0];
            y1 = x0 * m[0, 1] + x1 * m[1, 1] + x2 * m[2, 1];
            y2 = x0 * m[0, 2] + x1 * m[1, 2] + x2 * m[2, 2];
        }

        /// <summary>
        /// Returns a new 3×3 array with every entry multiplied by norm and leaves m unchanged; for
        /// example, norm 2 turns 0.5 into 1. Only the top-left 3×3 of a larger array is copied.
        /// </summary>
        public static float[,] GetNormalizedMatrix(float[,] m, float norm)
        {
            var mn = new float[3, 3];
            for (int x = 0; x < 3; x++)
            {
                for (int y = 0; y < 3; y++)
                {
                    mn[x, y] = m[x, y] * norm;
                }
            }
            return mn;
        }

        #endregion Helper Methods

    }
}
