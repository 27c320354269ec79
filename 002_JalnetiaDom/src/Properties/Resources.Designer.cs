namespace Jalnetia.Dom.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        internal Resources() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalnetia.Dom.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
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
        ///   Looks up a localized string similar to Node instance already in scene graph..
        /// </summary>
        internal static string NodeAlreadyInSceneGraph {
            get {
                return ResourceManager.GetString("NodeAlreadyInSceneGraph", resourceCulture);
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Only C# code supported..
        /// </summary>
        internal static string OnlyCSharpSupported {
            get {
                return ResourceManager.GetString("OnlyCSharpSupported", resourceCulture);
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to Dom can only handle value types and strings in properties..
        /// </summary>
        internal static string ValueTypeNotSupported {
            get {
                return ResourceManager.GetString("ValueTypeNotSupported", resourceCulture);
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to An error occured while reading jalnetia scene file: 
        ///{0} .
        /// </summary>
        internal static string XmlReadError {
            get {
                return ResourceManager.GetString("XmlReadError", resourceCulture);
            }
        }
        /// <summary>
        ///   Looks up a localized string similar to An invalid scene file has been read: 
        ///{0} .
        /// </summary>
        internal static string XmlValidationError {
            get {
                return ResourceManager.GetString("XmlValidationError", resourceCulture);
            }
        }
    }
}
