/*
 * Keeps a fixed catalogue of reference white points, each pairing a name, a German description and
 * an XYZ value, and exposes it through a static dictionary keyed by WhitePointName. The static
 * constructor first creates the dictionary and then calls BuildWhitepoints to fill it. That order
 * is required because the fill step writes into the dictionary. ByName hands out that shared
 * dictionary instance itself rather than a copy.
 */
using System.Collections.Generic;

namespace SoltaNor.Types.Imaging
{
	public class Whitepoint
	{
		#region	fields

		/// <summary>
		/// Each WhitePointName key is added exactly once during type initialization; Dictionary.Add
		/// throws on a duplicate key, so a repeated key in BuildWhitepoints would make the static
		/// constructor fail with a TypeInitializationException.
		/// </summary>
		private static readonly Dictionary<WhitePointName, Whitepoint> whitepoints;

		#endregion fields

		/// <summary>
		/// Every shown entry is normalized so that Y equals 1.0, with X and Z scaled relative to
		/// it.
		/// </summary>
		public ColorValue_XYZ Value { get; private set; }

		public string Name { get; private set; }

		public string Description { get; private set; }

		#region construction

		/// <summary>
		/// Kapselt einen Weißpunkt.
		/// </summary>
		/// <param name="name">Der Name des Weißpunktes.</param>
		/// <param name="description">Eine textuelle Beschreibung.</param>
		/// <param name="value">Der XYZ-Wert des Weißpunktes bezogen auf den 2°-Normalbeobachter und den CIE Y-Referenzwert.</param>
		public Whitepoint(string name, string description, ColorValue_XYZ value)
		{
			// No argument is checked, so a null name, description or value is stored as given.
			Name = name;
			Description = description;
			Value = value;
		}

		#endregion construction

		/// <summary>
		/// Returns only the short name such as "D65", not the description.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}

		public static IDictionary<WhitePointName, Whitepoint> ByName
		{
			get { return whitepoints; }
		}

		#region initialization

		/// <summary>
		/// Erstellt alle bekannten Referenzweißpunkte.
		/// </summary>
		private static void BuildWhitepoints()
		{
			// Adds eleven entries, from A to F11. Each key's Name string matches the enum member
			// it is stored under.
			whitepoints.Add(WhitePointName.A, new Whitepoint("A", "Von der CIE definierter Standard-Weißpunkt bei ungefähr 2856K. Dieser Weißpunkt entspricht einer durchschnittlichen Wolframglühlampe.",
				new ColorValue_XYZ(1.09850f, 1.00000f, 0.35585f)));

			whitepoints.Add(WhitePointName.B, new Whitepoint("B", "Weißpunkt bei ungefähr 4874K. Dieser Weißpunkt entspricht ungefähr Tageslicht am Mittag ist jedoch veraltet, da er zu ungenau ist.",
				new ColorValue_XYZ(0.99072f, 1.00000f, 0.85223f)));

			whitepoints.Add(WhitePointName.C, new Whitepoint("C", "Weißpunkt bei ungefähr 6774K. Dieser Weißpunkt entspricht dem durchschnittlichen Tageslicht ist jedoch veraltet, da er zu ungenau ist.",
				new ColorValue_XYZ(0.98074f, 1.00000f, 1.18232f)));

			whitepoints.Add(WhitePointName.D50, new Whitepoint("D50", "Von der CIE definierter Standard-Weißpunkt bei ungefähr 5000K (5003K). Dieser Weißpunkt wird als Referenzweiß in ICC-Farbprofilen verwendet.",
				new ColorValue_XYZ(0.96422f, 1.00000f, 0.82521f)));

			whitepoints.Add(WhitePointName.D55, new Whitepoint("D55", "Von der CIE definierter Standard-Weißpunkt bei ungefähr 5500K.",
				new ColorValue_XYZ(0.95682f, 1.00000f, 0.92149f)));

			whitepoints.Add(WhitePointName.D65, new Whitepoint("D65", "Von der CIE definierter Standard-Weißpunkt bei ungefähr 6500K (6504K). Dieser Weißpunkt wird häufig im europäischen Raum als Referenzweiß verwendet.",
				new ColorValue_XYZ(0.95047f, 1.00000f, 1.08883f)));

			whitepoints.Add(WhitePointName.D75, new Whitepoint("D75", "Von der CIE definierter Standard-Weißpunkt bei ungefähr 7500K.",
				new ColorValue_XYZ(0.94972f, 1.00000f, 1.22638f)));

			// With X = Y = Z = 1, the chromaticity x = X / (X + Y + Z) = 1/3, and y works out the
			// same way, as the description states.
			whitepoints.Add(WhitePointName.E, new Whitepoint("E", "Ein Weißpunkt dessen x-y-Koordinaten gleich sind (1/3). Er entspricht keinem Schwarzkörper liegt aber nahe an 5455K.",
				new ColorValue_XYZ(1.00000f, 1.00000f, 1.00000f)));

			whitepoints.Add(WhitePointName.F2, new Whitepoint("F2", "Ein Weißpunkt für eine Leuchtstofflichtquelle mit einem schmalen und einem breiten Frequenzband.",
				new ColorValue_XYZ(0.99186f, 1.00000f, 0.67393f)));

			whitepoints.Add(WhitePointName.F7, new Whitepoint("F7", "Ein Weißpunkt für eine breitbandige Leuchtstofflichtquelle.",
				new ColorValue_XYZ(0.95041f, 1.00000f, 1.08747f)));

			whitepoints.Add(WhitePointName.F11, new Whitepoint("F11", "Ein Weißpunkt für eine schmalbandige 3-Band-Leuchtstofflichtquelle.",
				new ColorValue_XYZ(1.00962f, 1.00000f, 0.64350f)));
		}

		#endregion initialization

        #region constructor

        /// <summary>
        /// The dictionary must be assigned before BuildWhitepoints runs, because every Add call
        /// dereferences it.
        /// </summary>
        static Whitepoint()
		{
			whitepoints = new Dictionary<WhitePointName, Whitepoint>();

			BuildWhitepoints();
		}

		#endregion constructor
    }
}
