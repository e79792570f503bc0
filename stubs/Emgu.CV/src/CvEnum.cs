// Stand-in for Emgu CV 2 (Emgu.CV.dll): the enums of Emgu.CV.CvEnum that 017 uses, with OpenCV's values.
namespace Emgu.CV.CvEnum
{
    /// <summary>Threshold types (cvThreshold); CV_THRESH_OTSU may be or-ed to one of the others.</summary>
    public enum THRESH
    {
        CV_THRESH_BINARY = 0,
        CV_THRESH_BINARY_INV = 1,
        CV_THRESH_TRUNC = 2,
        CV_THRESH_TOZERO = 3,
        CV_THRESH_TOZERO_INV = 4,
        CV_THRESH_OTSU = 8
    }

    /// <summary>Comparisons (cvCmpS).</summary>
    public enum CMP_TYPE
    {
        CV_CMP_EQ = 0,
        CV_CMP_GT = 1,
        CV_CMP_GE = 2,
        CV_CMP_LT = 3,
        CV_CMP_LE = 4,
        CV_CMP_NE = 5
    }

    /// <summary>Interpolation (cvResize).</summary>
    public enum INTER
    {
        CV_INTER_NN = 0,
        CV_INTER_LINEAR = 1,
        CV_INTER_CUBIC = 2,
        CV_INTER_AREA = 3
    }

    /// <summary>Smoothing methods (cvSmooth).</summary>
    public enum SMOOTH_TYPE
    {
        CV_BLUR_NO_SCALE = 0,
        CV_BLUR = 1,
        CV_GAUSSIAN = 2,
        CV_MEDIAN = 3,
        CV_BILATERAL = 4
    }

    /// <summary>Pyramid filter (cvPyrDown, cvPyrUp).</summary>
    public enum FILTER_TYPE
    {
        CV_GAUSSIAN_5x5 = 7
    }

    /// <summary>Flags of cvDFT.</summary>
    public enum CV_DXT
    {
        CV_DXT_FORWARD = 0,
        CV_DXT_INV_SCALE = 3
    }

    /// <summary>Flags of cvDCT.</summary>
    public enum CV_DCT_TYPE
    {
        CV_DXT_FORWARD = 0,
        CV_DXT_INVERSE = 1
    }
}
