/*
 * Static helpers for the metadata code. The logging overloads format a message and hand it to
 * Logger. The root folder of the desktop metadata files is looked up once from the registry and
 * then cached. A text encoding is picked from the current thread's culture.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Win32;

using Talrotro.PriroRa.Util;
using Talrotro.Api.Metadata;


namespace Talrotro.Api.Metadata
{
    internal static class MetadataUtils
    {
        #region Members

        public static void LogMessage(System.Diagnostics.TraceLevel traceLevel, String message, params object[] args)
        {
            Logger.WriteLineIf(traceLevel, message, args);
        }

        /// <summary>
        /// Formats the message with its args, using the literal "Message" when message is null. It
        /// then appends a newline and the exception's full ToString (nothing for a null exception)
        /// and logs the whole text at the given level.
        /// </summary>
        public static void LogMessage(System.Diagnostics.TraceLevel traceLevel, Exception ex, String message, params object[] args)
        {
            String newMessage = String.Format("{0}{1}{2}", (null == message) ? "Message" : String.Format(message, args), Environment.NewLine, (null == ex) ? "" : ex.ToString());
            LogMessage(traceLevel, newMessage);
        }

        /// <summary>
        /// Logs without a trace level; the message is formatted here before being passed on.
        /// </summary>
        public static void LogMessage(String message, params object[] args)
        {
            Logger.WriteLine(String.Format(message, args));
        }



        private static String CurrentTimestamp
        {
            get
            {
                DateTime time = DateTime.Now;
                StringBuilder sb = new StringBuilder();
                sb.Append(String.Format("<{0,2:00}/{1,2:00}-{2,2:00}:{3,2:00}:{4,2:00}.{5,3:000}> ", time.Month, time.Day, time.Hour, time.Minute, time.Second, time.Millisecond));
                return sb.ToString();

            }
        }

        private const String REG_WINTRV_USERINFO = "User Info";
        private const String REG_BBFIELDS = "Field Table";
        private const String REG_BBFIELDS_TBL = "Path Name";

        /// <summary> Roots metadata(BBFields files) folder for Desktop API.</summary>
        public static String DesktopApiRootMetadataFolder
        {
            get
            {
                // No lock guards this lazy cache, so threads racing on the first read may each
                // query the registry before the field is set.
                if (null == _desktopApiRootMetadataFolder)
                {
                    String rootMetadataFolder = @"c:\blp\api";

                    using ( IRegistryKey key = BaseRegistryKey.GetBlpRegistryRoot() )
                    {
                        RegistryKey fieldRegistryKey = key.OpenKey(REG_BBFIELDS, false);
                        // The registry value names a file path, and only its directory is kept. If
                        // the key is missing or the value is not a string, the built-in default
                        // folder is used.
                        if ((null != fieldRegistryKey) && (fieldRegistryKey.GetValue(REG_BBFIELDS_TBL) is String))
                        {
                            rootMetadataFolder = Path.GetDirectoryName(fieldRegistryKey.GetValue(REG_BBFIELDS_TBL) as String);
                        }
                    }

                    _desktopApiRootMetadataFolder = rootMetadataFolder;
                }
                return _desktopApiRootMetadataFolder;
            }
        }
        private static String _desktopApiRootMetadataFolder;

        public static Encoding CurrentThreadEncoding
        {
            get
            {
                Encoding encoding;
                // Japanese cultures get code page 932 and every other culture gets 1252. The
                // choice is made on each read from the calling thread's culture and is not cached.
                if (String.Equals(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName, "ja", StringComparison.OrdinalIgnoreCase))
                    encoding = Encoding.GetEncoding(932);
                else
                    encoding = Encoding.GetEncoding(1252);

                return encoding;
            }
        }

        #endregion
    }
}
