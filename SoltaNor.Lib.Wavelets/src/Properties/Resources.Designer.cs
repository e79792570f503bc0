namespace SoltaNor.Lib.Wavelets.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SoltaNor.Lib.Wavelets.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wavelets.
        /// </summary>
        internal static string Group_Imaging_Wavelets {
            get {
                return ResourceManager.GetString("Group_Imaging_Wavelets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Discrete TC Wavelet 2D T.
        /// </summary>
        internal static string NDTCWT2D_Caption {
            get {
                return ResourceManager.GetString("NDTCWT2D_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Perform 2D decimated TC wavelet transform.
        /// </summary>
        internal static string NDTCWT2D_Description {
            get {
                return ResourceManager.GetString("NDTCWT2D_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Decimated TC Wavelet 2D QShift.
        /// </summary>
        internal static string NDTCWTQShift2D_Caption {
            get {
                return ResourceManager.GetString("NDTCWTQShift2D_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Perform 2D decimated TC wavelet transform using QShift wavelet matrixes.
        /// </summary>
        internal static string NDTCWTQShift2D_Description {
            get {
                return ResourceManager.GetString("NDTCWTQShift2D_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Discrete Wavelet 2D T.
        /// </summary>
        internal static string NDWT2D_Caption {
            get {
                return ResourceManager.GetString("NDWT2D_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Perform 2D discrete wavelet transform.
        /// </summary>
        internal static string NDWT2D_Description {
            get {
                return ResourceManager.GetString("NDWT2D_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inverse Discrete TC Wavelet 2D T.
        /// </summary>
        internal static string NIDTCWT2D_Caption {
            get {
                return ResourceManager.GetString("NIDTCWT2D_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Perform 2D inverse decimated TC wavelet transform.
        /// </summary>
        internal static string NIDTCWT2D_Description {
            get {
                return ResourceManager.GetString("NIDTCWT2D_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inverse Decimated TC Wavelet 2D QShift.
        /// </summary>
        internal static string NIDTCWTQShift2D_Caption {
            get {
                return ResourceManager.GetString("NIDTCWTQShift2D_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Perform 2D inverse decimated TC wavelet transform using QShift wavelet matrixes.
        /// </summary>
        internal static string NIDTCWTQShift2D_Description {
            get {
                return ResourceManager.GetString("NIDTCWTQShift2D_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inverse Discrete Wavelet 2D T.
        /// </summary>
        internal static string NIDWT2D_Caption {
            get {
                return ResourceManager.GetString("NIDWT2D_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Perform 2D discrete inverse wavelet transform.
        /// </summary>
        internal static string NIDWT2D_Description {
            get {
                return ResourceManager.GetString("NIDWT2D_Description", resourceCulture);
            }
        }
    }
}
