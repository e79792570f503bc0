using System;

namespace SoltaNor.Lib.OpenCV
{

	/// <summary>
	/// Values count from 0 in declared order, so reordering changes stored or cast numbers.
	/// </summary>
	public enum FLIP_METHOD{ NONE, HORIZONTAL, VERTICAL, BOTH };

	/// <summary>
	/// OpenCV - Color Codes (int)
	/// </summary>
	public enum COLOR_TYPE    { Gray, BGR, BGRA, HLS, HSV, Lab, Luv, XYC, YCrCb};

	/// <summary>
	/// OpenCV - Color Depths in Bit (int)
	/// </summary>
	public enum COLOR_DEPTH    { Byte, Single, Double, SByte }
}
