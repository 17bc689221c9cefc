namespace DSATray.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("DSATray.Resources.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string CheckForNewDrivers {
            get {
                return ResourceManager.GetString("CheckForNewDrivers", resourceCulture);
            }
        }

        public static string DsaBetaUrl {
            get {
                return ResourceManager.GetString("DsaBetaUrl", resourceCulture);
            }
        }

        public static string DsaUrl {
            get {
                return ResourceManager.GetString("DsaUrl", resourceCulture);
            }
        }

        public static string Exit {
            get {
                return ResourceManager.GetString("Exit", resourceCulture);
            }
        }

        public static string FAQUrl {
            get {
                return ResourceManager.GetString("FAQUrl", resourceCulture);
            }
        }

        public static string FrequentlyAskedQuestions {
            get {
                return ResourceManager.GetString("FrequentlyAskedQuestions", resourceCulture);
            }
        }

        public static string GetSupport {
            get {
                return ResourceManager.GetString("GetSupport", resourceCulture);
            }
        }

        public static string IcipLink {
            get {
                return ResourceManager.GetString("IcipLink", resourceCulture);
            }
        }

        public static string NotificationBodyUpdate {
            get {
                return ResourceManager.GetString("NotificationBodyUpdate", resourceCulture);
            }
        }

        public static string NotificationBodyUpdates {
            get {
                return ResourceManager.GetString("NotificationBodyUpdates", resourceCulture);
            }
        }

        public static string NotificationButtonText {
            get {
                return ResourceManager.GetString("NotificationButtonText", resourceCulture);
            }
        }

        public static string NotificationRebootBody {
            get {
                return ResourceManager.GetString("NotificationRebootBody", resourceCulture);
            }
        }

        public static string NotificationRebootTitle {
            get {
                return ResourceManager.GetString("NotificationRebootTitle", resourceCulture);
            }
        }

        public static string NotificationTitle {
            get {
                return ResourceManager.GetString("NotificationTitle", resourceCulture);
            }
        }

        public static string ProductImprovementOptIn {
            get {
                return ResourceManager.GetString("ProductImprovementOptIn", resourceCulture);
            }
        }

        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }

        public static string Settings_OpenWindowFailure {
            get {
                return ResourceManager.GetString("Settings_OpenWindowFailure", resourceCulture);
            }
        }

        public static string SupportUrl {
            get {
                return ResourceManager.GetString("SupportUrl", resourceCulture);
            }
        }

        public static string ToolTipText1Update {
            get {
                return ResourceManager.GetString("ToolTipText1Update", resourceCulture);
            }
        }

        public static string ToolTipTextLastChecked {
            get {
                return ResourceManager.GetString("ToolTipTextLastChecked", resourceCulture);
            }
        }

        public static string ToolTipTextNever {
            get {
                return ResourceManager.GetString("ToolTipTextNever", resourceCulture);
            }
        }

        public static string ToolTipTextNoUpdates {
            get {
                return ResourceManager.GetString("ToolTipTextNoUpdates", resourceCulture);
            }
        }

        public static string ToolTipTextTitle {
            get {
                return ResourceManager.GetString("ToolTipTextTitle", resourceCulture);
            }
        }

        public static string ToolTipTextUpdates {
            get {
                return ResourceManager.GetString("ToolTipTextUpdates", resourceCulture);
            }
        }
    }
}
