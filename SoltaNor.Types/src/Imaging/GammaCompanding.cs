/*
 * Pairs a forward transfer curve, which turns linear channel values into encoded ones, with its
 * inverse, and applies either curve to the three channels of an RGB value. A curve pair is built
 * either from two delegates or from a single exponent that yields both power functions. A static
 * constructor fills one shared table with five predefined pairs, looked up through ByName by
 * GammaCompandingName. Apply and Reverse undo each other up to float rounding.
 */
using System;
using System.Collections.Generic;

namespace SoltaNor.Types.Imaging
{
    /// <summary>
    /// Eine Klasse zur Repräsentation eine Gamma-Komprimierungsverfahren. Über die statische Eigenschaft "ByName" kann man die verbreiteten Komprimierungsverfahren in Form eine IDictionary bekommen.
    /// </summary>
    public class GammaCompanding
    {
        /// <summary>
        /// Forward curve, from linear to encoded; used by Apply and ApplyInPlace.
        /// </summary>
        public GammaTransferFunction Transfer { get; private set; }
        /// <summary>
        /// Backward curve, from encoded to linear; used by Reverse and ReverseInPlace.
        /// </summary>
        public GammaTransferFunction InverseTransfer { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }

        public GammaCompanding(string name, string description,
                               GammaTransferFunction transfer, GammaTransferFunction inverseTransfer)
        {
            Name = name;
            Description = description;
            Transfer = transfer;
            InverseTransfer = inverseTransfer;
        }

        /// <summary>
        /// Builds Transfer as v^(1/exponent) and InverseTransfer as v^exponent. With exponent 2.2,
        /// 0.5 encodes to about 0.73 and decodes back to 0.5. A negative input gives NaN, since
        /// Math.Pow returns NaN for a negative base with a fractional exponent.
        /// </summary>
        public GammaCompanding(string name, string description, float exponent)
        {
            Name = name;
            Description = description;

            Transfer = ((vLinear) => (float) Math.Pow(vLinear, 1d/exponent));
            InverseTransfer = ((v) => (float) Math.Pow(v, exponent));
        }

        /// <summary>
        /// Filled once by the static constructor and then shared by every lookup through ByName.
        /// </summary>
        private static readonly Dictionary<GammaCompandingName, GammaCompanding> compandings;

        /// <summary>
        /// Runs before the class is first used, so ByName is complete before any lookup.
        /// Dictionary.Add throws if a key is given twice.
        /// </summary>
        static GammaCompanding()
        {
            compandings = new Dictionary<GammaCompandingName, GammaCompanding>();
            compandings.Add(GammaCompandingName.None,
                            new GammaCompanding("1.0", "Linearer Transfer.", TransferIdentity, TransferIdentity));

            compandings.Add(GammaCompandingName.Log_1_8,
                            new GammaCompanding("1.8", "Logarithmische Gammakurve mit dem Exponenten 1.8.",
                                                Transfer_1_8, Transfer_1_8_Inv));
            compandings.Add(GammaCompandingName.Log_2_2,
                            new GammaCompanding("2.2", "Logarithmische Gammakurve mit dem Exponenten 2.2.",
                                                Transfer_2_2, Transfer_2_2_Inv));
            compandings.Add(GammaCompandingName.sRGB,
                            new GammaCompanding("sRGB",
                                                "Duale Gammakurve mit linearem Verlauf nahe Null und logarithmischem Verlauf mit dem Exponenten 2.4 von Null entfernt. Diese Kurve ist sehr ähnlich der logarithmischen Kurve mit dem Exponenten 2.2 vermeidet aber numerische Probleme mit sehr kleinen Werten.",
                                                Transfer_sRGB, Transfer_sRGB_Inv));
            compandings.Add(GammaCompandingName.LStar,
                            new GammaCompanding("L*", "Die Gammakurve des ECI RGB v2 Farbraums.", Transfer_LStar,
                                                Transfer_LStar_Inv));
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Wendet den Gamma-Transfer auf einen RGB-Farbwert an
        /// </summary>
        public ColorValue_RGB Apply(ColorValue_RGB rgbLinear)
        {
            // Each channel goes through Transfer on its own; no value is clamped, so inputs
            // outside 0–1 pass through the curve unchanged in kind.
            return new ColorValue_RGB(Transfer.Invoke(rgbLinear.R), Transfer.Invoke(rgbLinear.G),
                                      Transfer.Invoke(rgbLinear.B));
        }

        /// <summary>
        /// Wendet den Gamma-Transfer auf einen RGB-Farbwert an
        /// </summary>
        public void ApplyInPlace(ref ColorValue_RGB rgb)
        {
            // Writes back through the ref parameter, so the caller's struct changes and no new
            // value is built.
            rgb.R = Transfer.Invoke(rgb.R);
            rgb.G = Transfer.Invoke(rgb.G);
            rgb.B = Transfer.Invoke(rgb.B);
        }

        /// <summary>
        /// Kehrt den Gamma-Transfer auf einen RGB-Farbwert um (Umkehrung von Apply()
        /// </summary>
        public ColorValue_RGB Reverse(ColorValue_RGB rgbNonLinear)
        {
            return new ColorValue_RGB(InverseTransfer.Invoke(rgbNonLinear.R), InverseTransfer.Invoke(rgbNonLinear.G),
                                      InverseTransfer.Invoke(rgbNonLinear.B));
        }

        /// <summary>
        /// Kehrt den Gamma-Transfer auf einen RGB-Farbwert um (Umkehrung von Apply()
        /// </summary>
        public void ReverseInPlace(ref ColorValue_RGB rgb)
        {
            // Same as Reverse, but the results overwrite the caller's struct through the ref
            // parameter.
            rgb.R = InverseTransfer.Invoke(rgb.R);
            rgb.G = InverseTransfer.Invoke(rgb.G);
            rgb.B = InverseTransfer.Invoke(rgb.B);
        }




        #region Standard-Gammata

        public static float TransferIdentity(float v)
        {
            return v;
        }


        /// <summary>
        /// Plain power curve, with the same behaviour on negative input as the exponent
        /// constructor.
        /// </summary>
        public static float Transfer_2_2(float vLinear)
        {
            return (float) Math.Pow(vLinear, 1d/2.2);
        }

        public static float Transfer_2_2_Inv(float v)
        {
            return (float) Math.Pow(v, 2.2);
        }

        public static float Transfer_1_8(float vLinear)
        {
            return (float) Math.Pow(vLinear, 1d/1.8);
        }

        public static float Transfer_1_8_Inv(float v)
        {
            return (float) Math.Pow(v, 1.8);
        }

        /// <summary>
        /// Linear below 0.0031308 and a power curve above it; 0.0031308 × 12.92 is about 0.04045,
        /// so both pieces meet where the inverse switches. Example: 0.5 gives 1.055 × 0.5^(1/2.4) −
        /// 0.055 ≈ 0.735. Negative inputs take the linear branch, so they do not give NaN.
        /// </summary>
        public static float Transfer_sRGB(float vLinear)
        {
            return (vLinear <= 0.0031308f ? 12.92f*vLinear : (float) (1.055*Math.Pow(vLinear, 1.0/2.4) - 0.055));
        }

        public static float Transfer_sRGB_Inv(float v)
        {
            // Switches at 0.04045, the forward curve's value at its own threshold, so the two
            // functions invert each other piece by piece.
            return (v <= 0.04045f ? v/12.92f :(float) Math.Pow((v + 0.055)/1.055 , 2.4));
        }


        public static float Transfer_LStar(float vLinear)
        {
            // 0.008856 × 9.033 ≈ 0.08, and the cube-root branch also gives about 0.08 there, so
            // the curve is continuous. An input of 1 maps to 1.16 − 0.16 = 1.
            return (float) (vLinear <= 0.008856f ? (vLinear * 9.033f) : 1.16 * Math.Pow(vLinear, 0.3333333333333333) - 0.16);
        }

        public static float Transfer_LStar_Inv(float v)
        {
            // The 0.08 threshold is the forward curve's output at 0.008856, so each branch undoes
            // its counterpart.
            return (v <= 0.08f ? (v / 9.033f): (float) (Math.Pow((v + 0.16) / 1.16, 3)));
        }

        #endregion

        /// <summary>
        /// Returns the shared dictionary itself, not a copy, so entries added or replaced through
        /// it are seen by every later lookup.
        /// </summary>
        public static IDictionary<GammaCompandingName, GammaCompanding> ByName
        {
            get { return compandings; }
        }
    }
}
