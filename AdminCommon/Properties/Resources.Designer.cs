namespace Selnevel.AdminTool.AdminCommon.Properties {
    /// <summary>
    ///   The strongly typed resources of Resources.resx: the licence texts.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        ///   The cached ResourceManager of this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Selnevel.AdminTool.AdminCommon.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   The licence text (VBTools_J).
        /// </summary>
        internal static string VBTools_J {
            get {
                return ResourceManager.GetString("VBTools_J", resourceCulture);
            }
        }

        /// <summary>
        ///   The licence text (VBTools_F).
        /// </summary>
        internal static string VBTools_F {
            get {
                return ResourceManager.GetString("VBTools_F", resourceCulture);
            }
        }

        /// <summary>
        ///   The licence text (VBTools_I).
        /// </summary>
        internal static string VBTools_I {
            get {
                return ResourceManager.GetString("VBTools_I", resourceCulture);
            }
        }

        /// <summary>
        ///   The licence text (VBTools_G).
        /// </summary>
        internal static string VBTools_G {
            get {
                return ResourceManager.GetString("VBTools_G", resourceCulture);
            }
        }

        /// <summary>
        ///   The licence text (VBTools_S).
        /// </summary>
        internal static string VBTools_S {
            get {
                return ResourceManager.GetString("VBTools_S", resourceCulture);
            }
        }

        /// <summary>
        ///   The licence text (VBTools_E).
        /// </summary>
        internal static string VBTools_E {
            get {
                return ResourceManager.GetString("VBTools_E", resourceCulture);
            }
        }
    }
}
