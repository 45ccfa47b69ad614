using System;
using System.Diagnostics;
using System.IO;

namespace Talrotro.Api.Metadata
{
    [Serializable]
    internal sealed class MetadataInfo
    {
        /// <summary>
        /// File facts for change detection. Values stay at their defaults (MinValue and 0) when the
        /// file is missing or cannot be read; that case is only logged.
        /// </summary>
        public readonly DateTime CreationDate;
        public readonly DateTime LastWriteDate;
        public readonly long FileSize;
        public readonly String AdditionalInfo;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fileName">Name of file to obtain MetadataInfo for, as String.</param>
        public MetadataInfo(String fileName)
        {
            // Obtain CreationDate, LastWriteDate, FileSize from the file
            if (File.Exists(fileName))
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(fileName);
                    CreationDate = fileInfo.CreationTime;
                    LastWriteDate = fileInfo.LastWriteTime;
                    FileSize = fileInfo.Length;
                }
                catch (Exception ex)
                {
                    // The format string has no placeholder, so the file name argument does not
                    // appear in this log line.
                    MetadataUtils.LogMessage(TraceLevel.Warning, ex, "Exception thrown while creating MetadataInfo.", fileName);
                }
            }
            else
            {
                MetadataUtils.LogMessage(TraceLevel.Warning, "Cannot create MetadataInfo. The file {0} does not exist.", fileName);
            }

            AdditionalInfo = String.Empty;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fileName">Name of file to obtain data from, as String.</param>
        public MetadataInfo(String fileName, String additionalInfo)
        {
            // Obtain CreationDate, LastWriteDate, FileSize from the file
            if (File.Exists(fileName))
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(fileName);
                    CreationDate = fileInfo.CreationTime;
                    LastWriteDate = fileInfo.LastWriteTime;
                    FileSize = fileInfo.Length;
                }
                catch (Exception ex)
                {
                    MetadataUtils.LogMessage(TraceLevel.Warning, ex, "Exception thrown while creating MetadataInfo.", fileName);
                }
            }
            else
            {
                MetadataUtils.LogMessage(TraceLevel.Warning, "Cannot create MetadataInfo. The file {0} does not exist.", fileName);
            }

            AdditionalInfo = additionalInfo;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MetadataInfo(DateTime creationDate, DateTime lastWriteDate, int fileSize)
        {
            CreationDate = creationDate;
            LastWriteDate = lastWriteDate;
            FileSize = fileSize;
            AdditionalInfo = String.Empty;
        }

        /// <summary>
        /// Returns a string representation of the object.
        /// </summary>
        /// <returns>String.</returns>
        public override String ToString()
        {
            return String.Format("CreationDate:{0} LastWriteDate:{1} FileSize:{2} AdditionaInfo:{3}",
                                CreationDate, LastWriteDate, FileSize, AdditionalInfo);
        }

        /// <summary>
        /// Determines whether a supplied metadata information object is different.
        /// Used to act upon changed files for performance.
        /// </summary>
        /// <param name="rhs">MetadataInfo right-hand side.</param>
        /// <returns>Boolean :- true if metadata information differs, otherwise false.</returns>
        public bool IsDifferent(MetadataInfo rhs)
        {
            return (rhs.CreationDate != CreationDate) ||
                   (rhs.LastWriteDate != LastWriteDate) ||
                   (rhs.FileSize != FileSize);
        }
    }
}
