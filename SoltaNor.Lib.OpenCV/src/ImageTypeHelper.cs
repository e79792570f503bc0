/*
 * Supplies the Emgu CV image types and image factories that the OpenCV nodes use to declare port
 * types and to allocate their result images. The four static arrays are fixed lists of closed
 * Image<color, depth> types, which node constructors hand to ports as the accepted types.
 * CreateImage reads the color and depth type arguments off an existing image and allocates a blank
 * image of the same pair, so a node can write its output into an image shaped like its input.
 * BuildColorType maps the COLOR_TYPE enum to the matching Emgu color structure, giving a value
 * usable as the color argument of the type-based CreateImage overload.
 */
using System;

namespace SoltaNor.Lib.OpenCV {
  /// <summary>
  /// Hilfsmethoden für den Umgang mit der Emgu-CV-Bibliothek.
  /// </summary>
  internal static class ImageTypeHelper {
    #region All Types
    /// <summary>
    /// Pairs each of the nine color structures with each of the four depths byte, float, double and
    /// sbyte, grouped by depth, for 9 × 4 = 36 entries. These are the same 36 pairs that
    /// CreateImage(Type, Type, int, int) has a branch for, so any image whose type is in this list
    /// can be passed to CreateImage(IImage) without getting null back.
    /// </summary>
    public static readonly Type[] allTypes = {
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Gray, byte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Bgra, byte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Hls, byte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Hsv, byte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Lab, byte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Luv, byte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Xyz, byte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Ycc, byte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Gray, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Bgr, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Bgra, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Hls, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Hsv, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Lab, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Luv, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Xyz, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Ycc, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Gray, double>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Bgr, double>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Bgra, double>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Hls, double>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Hsv, double>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Lab, double>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Luv, double>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Xyz, double>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Ycc, double>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Gray, sbyte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Bgr, sbyte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Bgra, sbyte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Hls, sbyte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Hsv, sbyte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Lab, sbyte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Luv, sbyte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Xyz, sbyte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Ycc, sbyte>)
    };
    #endregion

    #region Floating Types
    /// <summary>
    /// Holds 17 types: the nine float pairs, then the double pairs from Gray through Xyz.
    /// Image&lt;Ycc, double&gt; appears in allTypes but is not in this list.
    /// </summary>
    public static readonly Type[] floatingTypes = {
      // Hinweis: byte- und sbyte-Images sind nicht zugelassen.
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Gray, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Bgr, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Bgra, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Hls, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Hsv, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Lab, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Luv, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Xyz, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Ycc, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Gray, double>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Bgr, double>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Bgra, double>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Hls, double>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Hsv, double>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Lab, double>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Luv, double>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Xyz, double>)
    };
    #endregion

    #region Float Types
    /// <summary>
    /// Nine entries, one per color structure, all of float depth; every entry is also in
    /// floatingTypes and allTypes.
    /// </summary>
    public static readonly Type[] floatTypes = {
      // Hinweis: byte-, sbyte- und double-Images sind nicht zugelassen.
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Gray, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Bgr, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Bgra, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Hls, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Hsv, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Lab, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Luv, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Xyz, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Ycc, float>)
    };
    #endregion

    #region Gray Types
    /// <summary>
    /// Gray at each of the four depths. NcvInRangeS hands this array to its input port, which
    /// limits that port to single-channel images.
    /// </summary>
    public static readonly Type[] grayTypes = {
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Gray, byte>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Gray, float>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Gray, double>),
      typeof(Emgu.CV.Image<Emgu.CV.Structure.Gray, sbyte>)
    };
    #endregion

    /// <summary>
    /// Each of the nine cases returns a distinct structure type, suitable as the tColor argument of
    /// CreateImage(Type, Type, int, int).
    /// </summary>
    public static Type BuildColorType(COLOR_TYPE ct) {
      switch (ct) {
        case COLOR_TYPE.Gray: return typeof(Emgu.CV.Structure.Gray);
        case COLOR_TYPE.BGR: return typeof(Emgu.CV.Structure.Bgr);
        case COLOR_TYPE.BGRA: return typeof(Emgu.CV.Structure.Bgra);
        case COLOR_TYPE.HLS: return typeof(Emgu.CV.Structure.Hls);
        case COLOR_TYPE.HSV: return typeof(Emgu.CV.Structure.Hsv);
        case COLOR_TYPE.Lab: return typeof(Emgu.CV.Structure.Lab);
        case COLOR_TYPE.Luv: return typeof(Emgu.CV.Structure.Luv);
        case COLOR_TYPE.XYC: return typeof(Emgu.CV.Structure.Xyz);
        case COLOR_TYPE.YCrCb: return typeof(Emgu.CV.Structure.Ycc);
      }
      // Reached for any enum value without a case above, for example an out-of-range integer cast
      // to COLOR_TYPE. The exception message is just the parameter name.
      throw new ArgumentException("ct");
    }

    /// <summary>
    /// Works from the runtime type, so img itself must be an instance of a closed Image&lt;,&gt;
    /// type. A class that derives from Image&lt;Gray, byte&gt; and declares no type parameters is
    /// not generic, so it is rejected.
    /// </summary>
    public static Emgu.CV.IImage CreateImage(Emgu.CV.IImage img, int width, int height) {
      // A null img fails here with a NullReferenceException, before either check runs.
      Type t = img.GetType();
      // Rejects IImage implementations that are not generic classes.
      if (!t.IsGenericType) {
        throw new InvalidOperationException();
      }
      Type td = t.GetGenericTypeDefinition();
      // Rejects any other generic class, even one with two type parameters. After this check, ta
      // is known to hold [color, depth] in that order.
      if (td != typeof(Emgu.CV.Image<,>)) {
        throw new InvalidOperationException();
      }
      Type[] ta = t.GetGenericArguments();
      // For example, Image<Bgr, float> yields Bgr and float. A pair that is a valid Image<,> but
      // falls outside the 36 branches, such as (Gray, ushort), returns null rather than throwing.
      return CreateImage(ta[0], ta[1], width, height);
    }

    /// <summary>
    /// The result matches img in type, width and height, which lets the nodes pass both pointers to
    /// element-wise OpenCV calls. Because img.Size is read first, a null img throws here and not in
    /// the overload.
    /// </summary>
    public static Emgu.CV.IImage CreateImage(Emgu.CV.IImage img) {
      return CreateImage(img, img.Size.Width, img.Size.Height);
    }

    /// <summary>
    /// Selects the branch by depth first and then by color. Both types are compared with ==, so
    /// only these exact types match. Width and height are passed to the Emgu constructor without
    /// checks.
    /// </summary>
    public static Emgu.CV.IImage CreateImage(Type tColor, Type tDepth, int width, int height) {
      Emgu.CV.IImage result = null;

      if (tDepth == typeof(byte)) {
        if (tColor == typeof(Emgu.CV.Structure.Gray)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Gray, byte>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Bgr)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Bgra)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Bgra, byte>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Hls)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Hls, byte>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Hsv)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Hsv, byte>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Lab)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Lab, byte>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Luv)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Luv, byte>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Xyz)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Xyz, byte>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Ycc)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Ycc, byte>(width, height);
        }
      } else if (tDepth == typeof(float)) {
        if (tColor == typeof(Emgu.CV.Structure.Gray)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Gray, float>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Bgr)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Bgr, float>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Bgra)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Bgra, float>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Hls)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Hls, float>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Hsv)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Hsv, float>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Lab)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Lab, float>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Luv)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Luv, float>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Xyz)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Xyz, float>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Ycc)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Ycc, float>(width, height);
        }
      } else if (tDepth == typeof(double)) {
        if (tColor == typeof(Emgu.CV.Structure.Gray)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Gray, double>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Bgr)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Bgr, double>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Bgra)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Bgra, double>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Hls)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Hls, double>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Hsv)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Hsv, double>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Lab)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Lab, double>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Luv)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Luv, double>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Xyz)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Xyz, double>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Ycc)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Ycc, double>(width, height);
        }
      } else if (tDepth == typeof(sbyte)) {
        if (tColor == typeof(Emgu.CV.Structure.Gray)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Gray, sbyte>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Bgr)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Bgr, sbyte>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Bgra)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Bgra, sbyte>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Hls)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Hls, sbyte>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Hsv)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Hsv, sbyte>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Lab)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Lab, sbyte>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Luv)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Luv, sbyte>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Xyz)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Xyz, sbyte>(width, height);
        } else if (tColor == typeof(Emgu.CV.Structure.Ycc)) {
          result = new Emgu.CV.Image<Emgu.CV.Structure.Ycc, sbyte>(width, height);
        }
      }

      // Stays null when either type lies outside the nine colors or four depths; this method never
      // throws for an unsupported pair.
      return result;
    }
  }
}
