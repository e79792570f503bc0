/*
 * Bundles a color-space identifier and a display name with a pair of 3×3 matrices, and computes
 * Norm from the from-matrix when the object is constructed.
 */
namespace SoltaNor.Lib.Imaging.ColorModel
{
    public class ColorTransform
    {
        public ColorSpaces ColorSpace { get; private set; }
        public string Name { get; private set; }
        public float[,] FromMatrix { get; private set; }
        public float[,] ToMatrix { get; private set; }
        public float Norm { get; private set; }

        public ColorTransform(ColorSpaces colorSpace, string name, float[,] fromMatrix, float[,] toMatrix)
        {
            ColorSpace = colorSpace;
            Name = name;
            FromMatrix = fromMatrix;
            ToMatrix = toMatrix;
            // CalcNorm reads the from-matrix immediately, so it must be a non-null array of at
            // least 3×3.
            Norm = XyzTransformations.CalcNorm(fromMatrix);
        }
    }
}
