/*
 * Reads serialized API field segments from an open metadata file, finding them through the offset
 * arrays that ApiFieldFactoryDatabaseIndices returns for a mnemonic or api id. Slots 0 to 3 of an
 * offset array hold the file positions of the level 1 to level 4 segments, and -1 marks a level
 * the field lacks. SeekAndReadSegment seeks and deserializes one segment while holding a lock,
 * because every read shares one stream position. A separate map, guarded by a reader-writer lock,
 * records api reference ids against mnemonics for derived classes. Dispose releases the indices
 * and the stream once, guarded by an interlocked flag.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Text;
using System.Security;

// These are documented via calls from BbcommApiFieldFactory
#pragma warning disable 1591

namespace Talrotro.Api.Metadata
{
    /// <summary>
    /// Wrapper to the binary ApiField data and Indices into it
    /// </summary>
    internal class ApiFieldFactoryDatabase : IDisposable
    {
        /// <summary>
        /// Timeout in milliseconds for ReaderWriterLock acquisition; when it expires the lock
        /// throws ApplicationException, which the map methods rewrap as MetadataException.
        /// </summary>
        private const int _maxLockWait = 30000;			// 30 seconds

	protected readonly string _rootMetadataDatabaseFolder;		// The root database folder where the 3 required files are located

        protected readonly Encoding _textEncoding;				// The decoding mechanism for converting stream of bytes into legacy strings. 
								// Also max mnemonics is determined by assuming 1 txt byte / set of chars + null terminator.

        private readonly Dictionary<short, string> _categoryIdToNameMap;
        private readonly Dictionary<int, string> _apiReferenceIdToMnemonicMap;
        /// <summary>
        /// Separates shared readers in LookupMnmemonicByReferenceId from the exclusive writer in
        /// UpdateMnmemonicByReferenceId, so that a lookup never sees the dictionary while it is
        /// being changed.
        /// </summary>
        private readonly ReaderWriterLock _apiReferenceIdToMnemonicMapLock;

        private readonly ApiFieldFactoryDatabaseIndices _databaseIndices;
        private readonly BinaryFormatter _formatter;			// Used for serializing/deserializing the complete data and indices

        /// <summary>
        /// Has a single position shared by every reader, so all seeks and reads go through
        /// SeekAndReadSegment under _persistedMetadataStreamLock.
        /// </summary>
        private readonly FileStream _persistedMetadataStream;		// The opened API field metadata file
        private readonly object _persistedMetadataStreamLock;

        // Disposalbe pattern
        private int _isDisposed;

        /// <summary>
        /// Opens the API Field Factory Database given 5 pieces of information
        /// </summary>
        /// <param name="rootMetadataDatabaseFolder">The Folder where the 3 core files are located</param>
        /// <param name="textEncoding">The from bytes to string encoding</param>
        /// <param name="persistedMetadataStream">Open stream to the metadata database</param>
        /// <param name="categoryIdToNameMap">The category id to category name map</param>
        /// <param name="databaseIndices">The indices helper</param>
        public ApiFieldFactoryDatabase(string rootMetadataDatabaseFolder, Encoding textEncoding, FileStream persistedMetadataStream, Dictionary<short, string> categoryIdToNameMap, ApiFieldFactoryDatabaseIndices databaseIndices)
        {
            // Arguments are stored without checks; the stream and the indices passed in are closed
            // by this instance's Dispose.
            _rootMetadataDatabaseFolder = rootMetadataDatabaseFolder;
            _textEncoding = textEncoding;

            _persistedMetadataStream = persistedMetadataStream;
            _categoryIdToNameMap = categoryIdToNameMap;

            _databaseIndices = databaseIndices;

            _formatter = new BinaryFormatter();
            // The binder is set before any Deserialize call, so every segment read from the stream
            // resolves its types through it.
            _formatter.Binder = new MetadataDeserializationBinder();

            _persistedMetadataStreamLock = new object();

            _apiReferenceIdToMnemonicMapLock = new ReaderWriterLock();
            _apiReferenceIdToMnemonicMap = new Dictionary<int, string>();
        }

        public string GetCategoryName(short categoryId)
        {
            // The dictionary indexer throws KeyNotFoundException for an id that is not in the map.
            return _categoryIdToNameMap[categoryId];
        }

        public ApiField.Level1DataElements GetLevel1DataElements(string mnemonic)
        {
            // The index returns null for a null or empty mnemonic or one missing from its bucket,
            // and this overload passes that null on instead of throwing as the level 2 to 4
            // getters do.
            int[] offsets = _databaseIndices.GetDatabaseFileOffsets(mnemonic);
            if (offsets == null)
            {
                return null;
            }
            return (ApiField.Level1DataElements)SeekAndReadSegment(offsets[0]);
        }

        public ApiField.Level1DataElements GetLevel1DataElements(int apiId)
        {
            int[] offsets = _databaseIndices.GetDatabaseFileOffsets(apiId);
            if(offsets == null)
            {
                return null;
            }
            return (ApiField.Level1DataElements)SeekAndReadSegment(offsets[0]);
        }

        public ApiField.Level2DataElements GetLevel2DataElements(string mnemonic)
        {
            ApiField.Level2DataElements level2 = null;
            int[] offsets = _databaseIndices.GetDatabaseFileOffsets(mnemonic);
            // Unlike level 1, an unknown mnemonic is an error here; a known field with -1 in slot
            // 1 simply has no level 2 data and yields null. For example, offsets {0, 412, -1, -1}
            // give level 2 from position 412 and null for levels 3 and 4.
            if (offsets == null)
                throw new MetadataException("Unable to locate level2 offsets for {0}", mnemonic);
            if (offsets[1] != -1)
            {
                level2 = (ApiField.Level2DataElements)SeekAndReadSegment(offsets[1]);
            }
            return level2;
        }

        public ApiField.Level3DataElements GetLevel3DataElements(string mnemonic)
        {
            ApiField.Level3DataElements level3 = null;
            int[] offsets = _databaseIndices.GetDatabaseFileOffsets(mnemonic);
            if (offsets == null)
                throw new MetadataException("Unable to locate level3 offsets for {0}", mnemonic);
            if (offsets[2] != -1)
            {
                level3 = (ApiField.Level3DataElements)SeekAndReadSegment(offsets[2]);
            }
            return level3;
        }

        public ApiField.Level4DataElements GetLevel4DataElements(string mnemonic)
        {
            ApiField.Level4DataElements level4 = null;
            int[] offsets = _databaseIndices.GetDatabaseFileOffsets(mnemonic);
            if (offsets == null)
                throw new MetadataException("Unable to locate level4 offsets for {0}", mnemonic);
            if (offsets[3] != -1)
            {
                level4 = (ApiField.Level4DataElements)SeekAndReadSegment(offsets[3]);
            }
            return level4;
        }

        public void Dispose()
        {
            // The flag changes from 0 to 1 only for the first caller, so cleanup runs once even
            // under concurrent calls, and every later call does nothing.
            if(Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 0)
            {
                _databaseIndices.Dispose();

                // Taking the stream lock lets a read already in progress finish before the stream
                // closes; any later read fails on Seek with ObjectDisposedException, reported as
                // MetadataException.
                lock (_persistedMetadataStreamLock)
                {
                    if (_persistedMetadataStream != null)
                    {
                        _persistedMetadataStream.Dispose();
                    }
                }

                if (_apiReferenceIdToMnemonicMap != null)
                {
                    _apiReferenceIdToMnemonicMap.Clear();				// Runtime update list discarded
                }
                if (_categoryIdToNameMap != null)
                {
                    _categoryIdToNameMap.Clear();
                }
            }
        }

        public Encoding TextEncoding
        {
            get
            {
                return _textEncoding;
            }
        }

        /// <summary>
        /// Represents the number of ActiveFields
        /// </summary>
        public int ActiveFieldCount
        {
            get
            {
                // Counts only the reference ids recorded through UpdateMnmemonicByReferenceId, not
                // the fields stored in the metadata file.
                return _apiReferenceIdToMnemonicMap.Count;
            }
        }

        /// <summary>
        /// Represents all possibly available API fields
        /// </summary>
        public int TotalFieldCount
        {
            get
            {
                return _databaseIndices.MnemonicCount;
            }
        }

        /// <summary>
        /// Reverse map lookup for updates API fields
        /// </summary>
        /// <param name="apiReferenceId">The API system assigned token</param>
        /// <param name="mnemonic">The found mnemonic if successful</param>
        /// <returns>True if found, false otherwise, as mnemonic set to null</returns>
        protected bool LookupMnmemonicByReferenceId(int apiReferenceId, out string mnemonic)
        {
            try
            {
                // On timeout this throws ApplicationException before the lock is held, so the
                // catch below wraps it without a release being needed.
                _apiReferenceIdToMnemonicMapLock.AcquireReaderLock(_maxLockWait);
                bool found = _apiReferenceIdToMnemonicMap.TryGetValue(apiReferenceId, out mnemonic);
                _apiReferenceIdToMnemonicMapLock.ReleaseReaderLock();

                return found;
            }
            catch(ApplicationException ex)
            {
                throw new MetadataException(ex, "Unable to acquire reader lock on in-memory apiRefId map within the specified timeout: {0}", _maxLockWait);
            }
        }

        protected void UpdateMnmemonicByReferenceId(int apiReferenceId, string mnemonic)
        {
            // Set only after the writer lock is actually acquired, so the finally block releases
            // the lock only when this call holds it; a timeout leaves it false.
            bool lockAcquired = false;
            try
            {
                _apiReferenceIdToMnemonicMapLock.AcquireWriterLock(_maxLockWait);
                lockAcquired = true;

                // Indexer assignment replaces an existing mapping for the same reference id
                // instead of throwing on the duplicate.
                _apiReferenceIdToMnemonicMap[apiReferenceId] = mnemonic;
            }
            catch (ApplicationException ex)
            {
                throw new MetadataException(ex, "Unable to acquire writer lock on in-memory apiRefId map within the specified timeout: {0}", _maxLockWait);
            }
            finally
            {
                if (lockAcquired)
                {
                    _apiReferenceIdToMnemonicMapLock.ReleaseWriterLock();
                }
            }
        }

        private object SeekAndReadSegment(long offset)
        {
            object fieldSegment = null;
            // Seek and Deserialize must run as one unit, since another thread moving the shared
            // position between them would make this call read the wrong segment.
            lock (_persistedMetadataStreamLock)
            {
                try
                {
                    // The offset is an absolute position from the start of the file, taken from
                    // the index; each failure below is logged at Warning and rethrown as
                    // MetadataException with the original as the inner exception.
                    _persistedMetadataStream.Seek(offset, SeekOrigin.Begin);
                }
                catch (ArgumentException ex)
                {
                    MetadataException exceptionToThrow = new MetadataException(ex, "Invalid Seek offset argument:{0}. Reason:{1}", offset, ex.Message);
                    MetadataUtils.LogMessage(TraceLevel.Warning, exceptionToThrow.ToString());
                    throw exceptionToThrow;
                }
                catch (System.IO.IOException ex)
                {
                    MetadataException exceptionToThrow = new MetadataException(ex, "IO Exception: {0} on seek.", ex.Message);
                    MetadataUtils.LogMessage(TraceLevel.Warning, exceptionToThrow.ToString());
                    throw exceptionToThrow;
                }
                catch (ObjectDisposedException ex)
                {
                    MetadataException exceptionToThrow = new MetadataException(ex, "ObjectDisposed Exception: {0}", ex.Message);
                    MetadataUtils.LogMessage(TraceLevel.Warning, ex.ToString());
                    throw exceptionToThrow;
                }

                try
                {
                    // Reads one object graph starting at the current position; the untyped result
                    // is cast by the Get method that called this, so an offset pointing at a
                    // segment of another level fails there with InvalidCastException.
                    fieldSegment = _formatter.Deserialize(_persistedMetadataStream);
                }
                catch (SerializationException ex)
                {
                    MetadataException exceptionToThrow = new MetadataException(ex, "Unable to deserialize Field data: {0}", ex.Message);
                    MetadataUtils.LogMessage(TraceLevel.Warning, exceptionToThrow.ToString());
                    throw exceptionToThrow;
                }
                catch (SecurityException ex)
                {
                    // The current account name is included because permission failures during
                    // deserialization depend on the user running the process.
                    MetadataException exceptionToThrow = new MetadataException(ex, "Security exception while deserializing Field data: {0} for user: {1}", ex.Message, Environment.UserName);
                    MetadataUtils.LogMessage(TraceLevel.Warning, exceptionToThrow.ToString());
                    throw exceptionToThrow;
                }
            }

            return fieldSegment;
        }

	public const int MaxPersistedMnemonics = 128;
    }
}
#pragma warning restore 1591
