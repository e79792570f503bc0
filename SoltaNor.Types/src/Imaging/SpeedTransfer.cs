namespace SoltaNor.Types.Imaging
{
	/// <summary>
	/// Übertragungsfunktion der Farbwertetransformation
	/// </summary>
	public class SpeedTransfer
	{
		/// <summary>
		/// Funktions-Delegat
		/// </summary>
		private readonly TransferFunction f;
		/// <summary>
		/// Lookup-Tabelle
		/// </summary>
		private readonly double[] lookup;
		/// <summary>
		/// Schrittweite zwischen zwei Varianten
		/// </summary>
		private double step;
		private double inMinimum;
		private double inMaximum;

		/// <summary>
		/// Minimum des Ausgangsbereiches
		/// </summary>
		public double InMinimum { get { return this.inMinimum; } set { this.inMinimum = value; this.Rebuild(); } }
		/// <summary>
		/// Maximum des Ausgangsbereiches
		/// </summary>
		public double InMaximum { get { return this.inMaximum; } set { this.inMaximum = value; this.Rebuild(); } }

		private void Rebuild()
		{
			if (this.lookup == null)
				return;
			int size = this.lookup.Length - 1;
			this.step = (this.inMaximum - this.inMinimum) / size;
			for (int i = 0; i <= size; i++)
				this.lookup[i] = this.f(this.inMinimum + (this.step * i));
		}
		/// <summary>
		/// Minimum des Zielbereiches
		/// </summary>
		public double OutMinimum { get; set; }
		/// <summary>
		/// Maximum des Zielbereiches
		/// </summary>
		public double OutMaximum { get; set; }
		/// <summary>
		/// Wertebereich im Ausgangsbereich begrenzen
		/// </summary>
		public bool ClipIn { get; set; }
		/// <summary>
		/// Wertebereich im Zielbereich begrenzen
		/// </summary>
		public bool ClipOut { get; set; }

		/// <summary>
		/// Transfer mit der angegebenen Auflösung erstellen
		/// </summary>
		/// <param name="f">Übertragungsfunktion</param>
		/// <param name="size">LookupGröße = Auflösung</param>
		public SpeedTransfer(TransferFunction f, int size)
		{
			// The table is built in the constructor from InMinimum and InMaximum; setting these
			// later rebuilds the table and step.
			this.f = f;
			this.ClipIn = true;
			this.InMinimum = 0F;
			this.InMaximum = 1F;
			this.ClipOut = false;
			this.OutMinimum = 0F;
			this.OutMaximum = 1F;
			// size + 1 entries cover both ends, so with size 4 the samples lie at 0, 0.25, 0.5,
			// 0.75 and 1.
			this.lookup = new double[size + 1];
			this.Rebuild();
		}
		/// <summary>
		/// Übertragung von Werten
		/// </summary>
		/// <param name="v">Eingabewert</param>
		/// /// <returns>Ausgabewert</returns>
		public double ApplyTo(double v)
		{
			// Wertebereich einengen
			if (this.ClipIn)
			{
				// With ClipIn on, inputs are clamped to the table range, so the lookup index
				// always stays within bounds.
				v = System.Math.Min(this.InMaximum, System.Math.Max(this.InMinimum, v));
			}
			else if (v < this.InMinimum || v > this.InMaximum)
			{
				// Bereich nicht unterstützt
				// Neuberechnung
				if (!this.ClipOut)
					return f(v);
				else
					return System.Math.Min(this.OutMaximum, System.Math.Max(this.OutMinimum, f(v)));
			}
			// The fractional index lies between two table entries: with step 0.25 and v 0.6 the
			// index is 2.4, giving 0.6 * lookup[2] + 0.4 * lookup[3].
			double iv = v - this.InMinimum;
			double index = iv / step;
			// Runden
			int indexLow = (int)System.Math.Floor(index);
			int indexHigh = (int)System.Math.Ceiling(index);
			// An exact hit on a sample returns the entry directly and skips ClipOut.
			if (indexLow == indexHigh)
				return lookup[indexLow];
			// Mischungsverhältnis ermitteln
			double d = index - indexLow;
			// Interpolation
			double ov = this.lookup[indexHigh] * d + this.lookup[indexLow] * (1 - d);
			// Wertebereich einengen
			if (!this.ClipOut)
				return ov;
			else
				return System.Math.Min(this.OutMaximum, System.Math.Max(this.OutMinimum, ov));
		}
		/// <summary>
		/// Übertragung von Werten
		/// </summary>
		/// <param name="v">Eingabewert</param>
		/// /// <returns>Ausgabewert</returns>
		public float ApplyTo(float v)
		{
			// Wertebereich einengen
			if (this.ClipIn)
			{
				// Same lookup as the double overload, with the result narrowed to float.
				v = (float)System.Math.Min(this.InMaximum, System.Math.Max(this.InMinimum, v));
			}
			else if (v < this.InMinimum || v > this.InMaximum)
			{
				// Bereich nicht unterstützt
				// Neuberechnung
				if (!this.ClipOut)
					return (float)f(v);
				else
					return (float)System.Math.Min(this.OutMaximum, System.Math.Max(this.OutMinimum, f(v)));
			}
			double iv = v - this.InMinimum;
			double index = iv / step;
			// Runden
			int indexLow = (int)System.Math.Floor(index);
			int indexHigh = (int)System.Math.Ceiling(index);
			if (indexLow == indexHigh)
				return (float)lookup[indexLow];
			// Mischungsverhältnis ermitteln
			double d = index - indexLow;
			// Interpolation
			double ov = this.lookup[indexHigh] * d + this.lookup[indexLow] * (1 - d);
			// Wertebereich einengen
			if (!this.ClipOut)
				return (float)ov;
			else
				return (float)System.Math.Min(this.OutMaximum, System.Math.Max(this.OutMinimum, ov));
		}
		/// <summary>
		/// Übertragung von Werten
		/// </summary>
		/// <param name="v">Eingabewert</param>
		/// /// <returns>Ausgabewert</returns>
		public ushort ApplyTo(ushort v)
		{
			// In Licht umrechnen
			float fv = ((float)v) / ushort.MaxValue;
			// Wertebereich einengen
			if (this.ClipIn)
			{
				// The input is first scaled to [0, 1], so a ushort of 65535 becomes 1.
				fv = (float)System.Math.Min(this.InMaximum, System.Math.Max(this.InMinimum, fv));
			}
			else if (fv < this.InMinimum || fv > this.InMaximum)
			{
				// Bereich nicht unterstützt
				// Neuberechnung -> keine Begrenzung prüfen
				return (ushort)(System.Math.Min(1D, System.Math.Max(0D, this.f(fv))) * ushort.MaxValue);
			}
			// Index and interpolation work as in the double overload.
			double iv = fv - this.InMinimum;
			double index = iv / step;
			// Runden
			int indexLow = (int)System.Math.Floor(index);
			int indexHigh = (int)System.Math.Ceiling(index);
			// Mischungsverhältnis ermitteln
			double ov;
			if (indexLow == indexHigh)
				ov = lookup[indexLow];
			else
			{
				// Interpolation
				double d = index - indexLow;
				ov = this.lookup[indexHigh] * d + this.lookup[indexLow] * (1 - d);
			}
			// The result is always clamped to [0, 1] before scaling back, whatever ClipOut is, so
			// it cannot overflow the ushort.
			return (ushort)(System.Math.Min(1.0, System.Math.Max(0.0, ov)) * ushort.MaxValue);
		}
		/// <summary>
		/// Übertragung von Werten
		/// </summary>
		/// <param name="v">Eingabewert</param>
		/// /// <returns>Ausgabewert</returns>
		public byte ApplyTo(byte v)
		{
			// In Licht umrechnen
			float fv = ((float)v) / byte.MaxValue;
			// Wertebereich einengen
			if (this.ClipIn)
			{
				// The byte is scaled to [0, 1] by dividing by 255.
				fv = (float)System.Math.Min(this.InMaximum, System.Math.Max(this.InMinimum, fv));
			}
			else if (fv < this.InMinimum || fv > this.InMaximum)
			{
				// Bereich nicht unterstützt
				// Neuberechnung -> keine Begrenzung prüfen
				return (byte)(System.Math.Min(1D, System.Math.Max(0D, this.f(fv))) * byte.MaxValue);
			}
			double iv = fv - this.InMinimum;
			double index = iv / step;
			// Runden
			int indexLow = (int)System.Math.Floor(index);
			int indexHigh = (int)System.Math.Ceiling(index);
			// Mischungsverhältnis ermitteln
			double ov;
			if (indexLow == indexHigh)
				ov = lookup[indexLow];
			else
			{
				// Interpolation
				double d = index - indexLow;
				ov = this.lookup[indexHigh] * d + this.lookup[indexLow] * (1 - d);
			}
			// The result is always clamped to [0, 1] before scaling, so the cast to byte cannot
			// wrap.
			return (byte)(System.Math.Min(1.0, System.Math.Max(0.0, ov)) * byte.MaxValue);
		}
	}
}
