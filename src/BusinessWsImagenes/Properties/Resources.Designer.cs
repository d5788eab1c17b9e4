namespace BusinessWsImagenes.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BusinessWsImagenes.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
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
        
        public static string GET_TABLACONFIG_CTRLDIG {
            get {
                return ResourceManager.GetString("GET_TABLACONFIG_CTRLDIG", resourceCulture);
            }
        }
        
        public static string HSM_GETPACKAGETRANS {
            get {
                return ResourceManager.GetString("HSM_GETPACKAGETRANS", resourceCulture);
            }
        }
        
        public static string HSM_WEB_REGRESARUTA {
            get {
                return ResourceManager.GetString("HSM_WEB_REGRESARUTA", resourceCulture);
            }
        }
        
        public static string WEB_AC_ACTUALIZACAMPOS {
            get {
                return ResourceManager.GetString("WEB_AC_ACTUALIZACAMPOS", resourceCulture);
            }
        }
        
        public static string WEB_ACTLOTESCONSULTA {
            get {
                return ResourceManager.GetString("WEB_ACTLOTESCONSULTA", resourceCulture);
            }
        }
        
        public static string WEB_DELDOCTABLADIGITALIZAMAIN {
            get {
                return ResourceManager.GetString("WEB_DELDOCTABLADIGITALIZAMAIN", resourceCulture);
            }
        }
        
        public static string WEB_DELLOTE {
            get {
                return ResourceManager.GetString("WEB_DELLOTE", resourceCulture);
            }
        }
        
        public static string WEB_DOCHIJOS {
            get {
                return ResourceManager.GetString("WEB_DOCHIJOS", resourceCulture);
            }
        }
        
        public static string WEB_GET_LCDOCID {
            get {
                return ResourceManager.GetString("WEB_GET_LCDOCID", resourceCulture);
            }
        }
        
        public static string WEB_GET_LCSTATUS {
            get {
                return ResourceManager.GetString("WEB_GET_LCSTATUS", resourceCulture);
            }
        }
        
        public static string WEB_GETCAMPOSTIPODOCUMENTO {
            get {
                return ResourceManager.GetString("WEB_GETCAMPOSTIPODOCUMENTO", resourceCulture);
            }
        }
        
        public static string WEB_GETHIJOSTIPODOCUMENTO {
            get {
                return ResourceManager.GetString("WEB_GETHIJOSTIPODOCUMENTO", resourceCulture);
            }
        }
        
        public static string WEB_GETROOTTIPODOCUMENTO {
            get {
                return ResourceManager.GetString("WEB_GETROOTTIPODOCUMENTO", resourceCulture);
            }
        }
        
        public static string WEB_GETTIPOSDOCUMENTO {
            get {
                return ResourceManager.GetString("WEB_GETTIPOSDOCUMENTO", resourceCulture);
            }
        }
        
        public static string WEB_OBTENDVNOID {
            get {
                return ResourceManager.GetString("WEB_OBTENDVNOID", resourceCulture);
            }
        }
        
        public static string WEB_REGRESARUTA {
            get {
                return ResourceManager.GetString("WEB_REGRESARUTA", resourceCulture);
            }
        }
        
        public static string WEB_UPDATE_LCSTATUS {
            get {
                return ResourceManager.GetString("WEB_UPDATE_LCSTATUS", resourceCulture);
            }
        }
        
        public static string WEB_UPDATESTATUSIMAGE {
            get {
                return ResourceManager.GetString("WEB_UPDATESTATUSIMAGE", resourceCulture);
            }
        }
        
        public static string WEB_UPERROR {
            get {
                return ResourceManager.GetString("WEB_UPERROR", resourceCulture);
            }
        }
        
        public static string WEB_VERIFICALLAVE {
            get {
                return ResourceManager.GetString("WEB_VERIFICALLAVE", resourceCulture);
            }
        }
        
        public static string WSI_AGREGALOTE {
            get {
                return ResourceManager.GetString("WSI_AGREGALOTE", resourceCulture);
            }
        }
        
        public static string WSI_AGREGALOTETRANS {
            get {
                return ResourceManager.GetString("WSI_AGREGALOTETRANS", resourceCulture);
            }
        }
        
        public static string WSI_GETULTIMOLOTE {
            get {
                return ResourceManager.GetString("WSI_GETULTIMOLOTE", resourceCulture);
            }
        }
        
        public static string WSI_INSDIGITALIZAMAIN {
            get {
                return ResourceManager.GetString("WSI_INSDIGITALIZAMAIN", resourceCulture);
            }
        }
        
        public static string WSI_INSERTAIMGMEGA {
            get {
                return ResourceManager.GetString("WSI_INSERTAIMGMEGA", resourceCulture);
            }
        }
        
        public static string WSI_INSLOTESMEGA {
            get {
                return ResourceManager.GetString("WSI_INSLOTESMEGA", resourceCulture);
            }
        }
        
        public static string WSI_SP_INFOLOTE {
            get {
                return ResourceManager.GetString("WSI_SP_INFOLOTE", resourceCulture);
            }
        }
        
        public static string WSI_UPLOTES_TOTALDOC {
            get {
                return ResourceManager.GetString("WSI_UPLOTES_TOTALDOC", resourceCulture);
            }
        }
    }
}
