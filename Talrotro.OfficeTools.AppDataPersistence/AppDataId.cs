using System.Collections;

namespace Talrotro.OfficeTools.AppDataPersistence
{
    /// <summary>
    /// Information for AppDataPersistWebSvc
    /// </summary>
    public class AppDataId
    {
        /// <summary>
        /// Each value here is a Hashtable key, so a new value also needs an ID added in the static
        /// constructor.
        /// </summary>
        public enum DataType
        {
            TalrotroOfficeTools = 0,
            OfficeToolsFavorites = 1
        }

        /// <summary>
        /// The IDs for different data types
        /// </summary>
        static AppDataId()
        {
            dataId = new Hashtable();
            dataId[DataType.TalrotroOfficeTools] = "EA6B7E15-6B2F-4d5c-B8DE-10B2FB196256";
            dataId[DataType.OfficeToolsFavorites] = "75FE41DF-9904-4525-95D8-05850E7BEC33";
        }

        /// <summary>
        /// Return the Id for a given predifined type
        /// </summary>
        /// <param name="type">The data type</param>
        /// <returns>The data Id for the type</returns>
        public static string DataId(DataType type)
        {
            // A type with no entry in the static constructor gives null here, not an exception,
            // because the Hashtable indexer returns null for a missing key.
            return (string)dataId[type];
        }

        /// <summary>
        /// List of data Ids
        /// </summary>
        static private Hashtable dataId;
    }
}
