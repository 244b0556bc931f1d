namespace Garlavia.Melmedor.AS950.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Garlavia.Melmedor.AS950.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        public static string AS950_Dialogs_ModbusMap_TitleText {
            get {
                return ResourceManager.GetString("AS950_Dialogs_ModbusMap_TitleText", global::System.Globalization.CultureInfo.CurrentUICulture);
            }
        }
    }
}
