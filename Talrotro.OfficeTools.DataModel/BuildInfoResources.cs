/*
 * Reads the build's language identifier from the assembly resources as an integer.
 */
using System;

namespace Talrotro.OfficeTools.DataModel
{
    public static class BuildInfoResources
    {
        public static int LanguageId
        {
            get
            {
                return Convert.ToInt32(Properties.Resources.LanguageId);
            }
        }
    }
}
