using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Talrotro.Api.Metadata;

namespace Talrotro.Api.Metadata
{
    /// <summary>
    /// Field factory with a write-through in-memory cache keyed by normalized mnemonic. On
    /// construction it preloads recently used fields from disk, and on Dispose it writes them back.
    /// </summary>
    internal sealed class ApiFieldFactory : ApiFieldFactoryDatabase, IFieldFactory, IDisposable
    {
        #region Private Constants

        /// <summary>
        /// Lock timeout in milliseconds (30 s). If a lock is not granted in time, ReaderWriterLock
        /// throws ApplicationException, which the callers wrap in MetadataException.
        /// </summary>
        private const int _maxLockWait = 30000; // Max time to wait for any read/write locks

        #endregion

        #region Member declarations

        // Dictionary mapping mnemonic to field. This is a write-thru in-memory cache of fields loaded from db
        private readonly Dictionary<String, ApiField> _inMemoryFieldCache;
        private readonly ReaderWriterLock _inMemoryFieldCacheLock;
        private readonly Thread _userPreferencesLazyLoaderThread;
        private int _isDisposed;

        #endregion

        #region Constructors and disposer

        public ApiFieldFactory(String rootMetadataDatabaseFolder,
                                Encoding textEncoding,
                                FileStream cacheStream,
                                Dictionary<Int16, String> categoryIdToNameMap,
                                ApiFieldFactoryDatabaseIndices databaseIndices)
            : base(rootMetadataDatabaseFolder, textEncoding, cacheStream, categoryIdToNameMap, databaseIndices)
        {
            _inMemoryFieldCacheLock = new ReaderWriterLock();
            _inMemoryFieldCache = new Dictionary<string, ApiField>();

            // Preload commonly used fields from the user preferences file
            _userPreferencesLazyLoaderThread = new Thread(LazyLoaderThread);
            _userPreferencesLazyLoaderThread.IsBackground = true;
            // The loader thread calls GetField, which takes the cache lock, so it runs alongside
            // early callers of this factory.
            _userPreferencesLazyLoaderThread.Start(ApiFieldFactoryDatabaseBuilder.GetUserPreferencesFileName(rootMetadataDatabaseFolder, textEncoding));

            // Wait for thread to come back - however, if thread is stuck, we dont want to go too long.
            // This is a BEST effort attempt. We have to work with a hard limit on the wait time. In case this is longer,
            // the user will pay a price for the extra loads.
            _userPreferencesLazyLoaderThread.Join(1500);
        }

        public void Dispose()
        {
            // CompareExchange lets only the first Dispose do the work. Preferences are persisted
            // before the fields are released, because the sort still needs their TimeLoaded.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 0)
            {
                PersistUserPreferences();

                base.Dispose();
                // The cache is walked under the writer lock, so an insert still running on another
                // thread waits until the clear is done.
                _inMemoryFieldCacheLock.AcquireWriterLock(_maxLockWait);
                try
                {
                    foreach (ApiField field in _inMemoryFieldCache.Values)
                        field.Dispose();
                    _inMemoryFieldCache.Clear();
                }
                finally
                {
                    _inMemoryFieldCacheLock.ReleaseWriterLock();
                }
            }
        }

        #endregion

        #region Public Methods

        public IField this[String Mnemonic]
        {
            get { return GetField(Mnemonic); }
        }

        public IField GetField(String inputMnemonic)
        {
            if (_isDisposed != 0) throw new MetadataException("The Field factory has been closed.");


            // Null or empty mnemonic gives null and never touches the lock.
            if (inputMnemonic == null || inputMnemonic.Length == 0) return null;
            ApiField field;
            String normalizedMnemonic = ApiField.NormalizeMnemonic(inputMnemonic);
            try
            {
                _inMemoryFieldCacheLock.AcquireReaderLock(_maxLockWait);
            }
            catch (ApplicationException ex)
            {
                throw new MetadataException(ex, "Unable to acquire reader lock on {0} within the specified timeout: {1}", normalizedMnemonic, _maxLockWait);
            }
            bool bInMemoryCacheMiss = !_inMemoryFieldCache.TryGetValue(normalizedMnemonic, out field);
            _inMemoryFieldCacheLock.ReleaseReaderLock();
            // The lookup and the insert use separate locks, so two threads that miss at the same
            // moment both build the field; the later insert replaces the earlier one.
            if (!bInMemoryCacheMiss) return field;

            // Checks disposal again so a factory closed after the cache miss returns null instead
            // of reading the database.
            if (_isDisposed != 0) return null;

            // Field not in cache, read it from db, and construct. This is in the slow path in most cases.
            return ConstructFieldAndUpdateInMemoryCache(GetLevel1DataElements(normalizedMnemonic));
        }

        public IField this[Int32 apiReferenceId]
        {
            get { return GetActiveField(apiReferenceId); }
        }
        /// <summary>
        /// Resolves a reference id to a mnemonic first, so the result is shared with the cache used
        /// by GetField. Only on a miss does it build the field from the id-based record.
        /// </summary>
        public IField GetActiveField(int apiReferenceId)
        {
            if (_isDisposed != 0) throw new MetadataException("The Field factory has been closed.");


            // See if an active field is in db
            String mnemonic;
            if (LookupMnmemonicByReferenceId(apiReferenceId, out mnemonic))
                return GetField(mnemonic);

            // Not in db, try getting the rich description version.
            IField field = ConstructFieldAndUpdateInMemoryCache(GetLevel1DataElements(apiReferenceId));
            return field;
        }

        /// <summary>
        /// For performance, the outer API methods should call this to set up
        /// a batch of fields. Building the array first, and calling lookups
        /// sorted by 'checksum' nearly doubles DB lookup speeds.
        /// </summary>
        /// <param name="mnemonics">List of mnemonics to cache.</param>
        public void PreloadFields(String[] mnemonics)
        {
            if (null != mnemonics)
            {
                // Sorts the caller's array in place. Grouping mnemonics by slot orders the
                // database reads, which the summary above says speeds up lookups.
                Array.Sort(mnemonics, new ChecksumComparer());
                foreach (String mnemonic in mnemonics)
                {
                    GetField(mnemonic);
                }
            }
        }
        public void PreloadActiveFields(Int32[] apiReferenceIds)
        {
            if (null != apiReferenceIds)
            {
                foreach (Int32 apiReferenceId in apiReferenceIds)
                {
                    GetActiveField(apiReferenceId);
                }
            }
        }

        public String Version
        {
            get
            {
                IField versionField = GetActiveField((int)ApiReferenceId.Version);
                return null == versionField ? null : versionField.Description;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Stamps the load time and overwrites any cached entry for the mnemonic. It also records
        /// the id-to-mnemonic mapping so later id lookups hit the cache.
        /// </summary>
        private ApiField ConstructFieldAndUpdateInMemoryCache(ApiField.Level1DataElements lev1)
        {
            if (null == lev1)
                return null;

            lev1.TimeLoaded = DateTime.Now;
            ApiField field = new ApiField(this, lev1);

            // Save in our mnemonic -> data dictionary
            try
            {
                _inMemoryFieldCacheLock.AcquireWriterLock(_maxLockWait);
            }
            catch (ApplicationException ex)
            {
                throw new MetadataException(ex, "Unable to acquire writer lock on in-memory cache within the specified timeout: {0}", _maxLockWait);
            }
            _inMemoryFieldCache[lev1.Mnemonic] = field;
            _inMemoryFieldCacheLock.ReleaseWriterLock();

            UpdateMnmemonicByReferenceId(lev1.ApiReferenceId, lev1.Mnemonic);

            return field;
        }

        /// <summary> Thread target to preload fields from file into memory cache. </summary>
        /// <param name="ofname">Filename as String.</param>
        private void LazyLoaderThread(object ofname)
        {
            try
            {
                // Reads one raw mnemonic per line, with no normalization here; GetField normalizes
                // each one. Any failure is logged and ends preloading without affecting the
                // factory.
                String fname = ofname.ToString();
                if (!File.Exists(fname))
                    return;

                // Read the data file from disk, one mnemonic per line
                using (Stream stream = File.Open(fname, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (StreamReader reader = new StreamReader(stream))
                {
                    List<String> preloadFields = new List<String>();
                    String line;
                    while (null != (line = reader.ReadLine()))
                        preloadFields.Add(line);
                    PreloadFields(preloadFields.ToArray());
                }
            }
            catch (Exception ex)
            {
                MetadataUtils.LogMessage(TraceLevel.Warning, ex, "ApiFieldFactory - Lazy loader encounters exception: {0}, and terminates.", ex.Message);
            }

        }

        /// <summary>
        /// Write the user preferences (array of mnemonics)
        /// </summary>
        private void PersistUserPreferences()
        {
            bool bLocked = false;
            try
            {
                // Uses a 1 s timeout instead of _maxLockWait so Dispose is not held up. On
                // timeout, or on any I/O error, nothing is written and the exception is swallowed.
                _inMemoryFieldCacheLock.AcquireReaderLock(1000);
                bLocked = true;

                if (null == _inMemoryFieldCache || _inMemoryFieldCache.Count == 0)
                    return;
                using (Stream stream = File.Open(ApiFieldFactoryDatabaseBuilder.GetUserPreferencesFileName(_rootMetadataDatabaseFolder, _textEncoding), FileMode.Create, FileAccess.Write, FileShare.None))
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    // Keeps at most 128 mnemonics, the most recently loaded ones. The file is
                    // recreated each time, so older entries are dropped.
                    int numPreloads = _inMemoryFieldCache.Count < 128 ? _inMemoryFieldCache.Count : 128;

                    // Sort fields by last access time so that we persist user preferences on next load.
                    ApiField[] allFields = new ApiField[_inMemoryFieldCache.Count];
                    _inMemoryFieldCache.Values.CopyTo(allFields, 0);
                    Array.Sort(allFields, new ApiFieldComparer());

                    String[] preloadFields = new String[numPreloads];
                    for (int i = 0; i < numPreloads; ++i)
                    {
                        preloadFields[i] = allFields[i].Mnemonic;
                    }
                    foreach (String mnemonic in preloadFields)
                        writer.WriteLine(mnemonic);
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                if (bLocked)
                    _inMemoryFieldCacheLock.ReleaseReaderLock();
            }
        }


        /// <summary>
        /// Comparer used to sort an array faster from the file.
        /// </summary>
        private class ChecksumComparer : IComparer<String>
        {
            /// <summary>
            /// Orders strings only by slot number, so mnemonics in the same slot compare equal and
            /// keep an unspecified order.
            /// </summary>
            public int Compare(String x, String y)
            {
                int slotX = ApiFieldFactoryDatabaseIndices.CalculateMnemonicSlot(x);
                int slotY = ApiFieldFactoryDatabaseIndices.CalculateMnemonicSlot(y);
                if (slotX < slotY)
                    return -1;
                if (slotX > slotY)
                    return 1;
                return 0;
            }
        }

        /// <summary>
        /// Comparer used to sort fields by load time, most recent first.
        /// </summary>
        private class ApiFieldComparer : IComparer<ApiField>
        {
            /// <summary>
            /// Newest TimeLoaded first, with nulls placed after non-null fields.
            /// </summary>
            public int Compare(ApiField x, ApiField y)
            {
                if (x == null && y == null)
                    return 0;
                if (x != null && y == null)
                    return 1;
                if (x == null && y != null)
                    return -1;
                if (x.Level1Elements.TimeLoaded < y.Level1Elements.TimeLoaded)
                    return 1;
                if (x.Level1Elements.TimeLoaded > y.Level1Elements.TimeLoaded)
                    return -1;
                return 0;
            }
        }
        #endregion
    }
}
