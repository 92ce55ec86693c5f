namespace Agilent.JALTERIX.Utilities {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Agilent.JALTERIX.Utilities.Strings", typeof(Strings).Assembly);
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
        
        internal static string InvalidNumbers {
            get {
                return ResourceManager.GetString("InvalidNumbers", resourceCulture);
            }
        }
        
        internal static string NumericMinMaxRange {
            get {
                return ResourceManager.GetString("NumericMinMaxRange", resourceCulture);
            }
        }
        
        internal static string NumericMinMaxRangeInt {
            get {
                return ResourceManager.GetString("NumericMinMaxRangeInt", resourceCulture);
            }
        }
        
        internal static string RangeInBrackets {
            get {
                return ResourceManager.GetString("RangeInBrackets", resourceCulture);
            }
        }
        
        internal static string ValidAndInvalidNumbers {
            get {
                return ResourceManager.GetString("ValidAndInvalidNumbers", resourceCulture);
            }
        }
        
        internal static string ValidNumbers {
            get {
                return ResourceManager.GetString("ValidNumbers", resourceCulture);
            }
        }
        
        internal static string XmlGridErrorCouldNotLoadSchema {
            get {
                return ResourceManager.GetString("XmlGridErrorCouldNotLoadSchema", resourceCulture);
            }
        }
    }
}
