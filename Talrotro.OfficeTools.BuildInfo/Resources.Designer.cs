namespace Talrotro.OfficeTools.BuildInfo {
    using System;
    
    
    /// <summary>
    ///   Provides access to localized resources.
    /// </summary>
    public static class Resources {
        /// <summary>
        ///   Gets the language id (LCID) stored in the localized resources.
        /// </summary>
        public static int LanguageId {
            get {
                return System.Convert.ToInt32(Talrotro.OfficeTools.BuildInfo.Properties.Resources.LanguageId);
            }
        }
    }
}
