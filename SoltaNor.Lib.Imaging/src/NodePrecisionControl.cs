/*
 * Lets the user choose a bit depth for an IVariablePrecisionUnit from a drop-down of resource
 * labels. The constructor shows the unit's current depth; picking an entry maps its label back to
 * a BitDepth and goes through Precision, which updates the unit and raises PrecisionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SoltaNor.Lib.Imaging.Properties;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging
{
	public partial class NodePrecisionControl : UserControl
	{
		private static readonly Dictionary<BitDepth, string> lookup = new Dictionary<BitDepth, string>()
		{
			{ Types.Imaging.BitDepth.Low8Bit, Resources.BitDepth_Low8Bit },
			{ Types.Imaging.BitDepth.Mid16Bit, Resources.BitDepth_Mid16Bit },
			{ Types.Imaging.BitDepth.High32BitFloat, Resources.BitDepth_32BitFloat },
		};

		/// <summary>
		/// Filled by inverting lookup in the static constructor, so the three labels must differ or
		/// Add throws.
		/// </summary>
		private static readonly Dictionary<string, BitDepth> lookupInv = new Dictionary<string, BitDepth>();

		public event EventHandler PrecisionChanged;

		private readonly IVariablePrecisionUnit unit;
		private BitDepth precision;

		static NodePrecisionControl()
		{
			foreach (KeyValuePair<BitDepth, string> key in lookup)
			{
				lookupInv.Add(key.Value, key.Key);
			}
		}

		public NodePrecisionControl(IVariablePrecisionUnit unit)
		{
			this.unit = unit;

			InitializeComponent();

			cmbPrecision.Items.AddRange(lookup.Values.Cast<object>().ToArray());

			// Set before selecting so the SelectedIndexChanged this fires finds an equal value and
			// returns.
			precision = unit.Precision;
			cmbPrecision.SelectedItem = lookup[precision];
		}

		public BitDepth Precision
		{
			get { return precision; }
			set
			{
				// Assigning SelectedItem below re-enters this setter through the combo event;
				// precision is already updated, so that call stops here.
				if (value == precision) return;

				precision = value;
				cmbPrecision.SelectedItem = lookup[value];
				unit.Precision = precision;
				EventHandler precisionChanged = PrecisionChanged;
				if (precisionChanged != null)
				{
					precisionChanged(this, EventArgs.Empty);
				}
			}
		}

		private void CmbPrecisionSelectedIndexChanged(object sender, EventArgs e)
		{
			Precision = lookupInv[(string)cmbPrecision.SelectedItem];
		}
	}
}
