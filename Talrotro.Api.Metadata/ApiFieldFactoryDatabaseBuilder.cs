namespace Talrotro.Api.Metadata
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Diagnostics;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Text;
    using System.Threading;
    using Talrotro.Api;
    using Talrotro.Api.Metadata;
    using Talrotro.Util;

    #region class ApiFieldFactoryDatabaseBuilder
    /// ****************************************************
    /// <summary>
    ///     The ApiFieldFactoryDatabaseBuilder manages the creation and reading of the local database
    ///     from parsed bbfields.tbl/ext/ovr files, building a dictionary of FieldApiMetadata
    ///     and all of the index tables necessary to efficiently use it in the API. It also manages
    ///     the creation and incremental loading of the ApiField dictionary and creates the ApiFieldFactory.
    /// </summary>
    //////////////////////////////////////////////////////
    internal sealed class ApiFieldFactoryDatabaseBuilder : IFieldFactoryBuilder, IDisposable
    {
        #region Constants

        // Named mutex name.
        private const string _DatabaseStatusMutexName = "Talrotro.Api.Metadata.ApiFieldFactoryBuilder.Mtx";

        // Maximum length of time to wait to load the Metadatabase instance - this should always be less than
        // a time that would bother a user even if the database needs to be built.
        // It takes about 10 seconds on a 3.0 Ghz box, but can take up to 30 on the worst we (or most customers) actually are actually
        // using in prod today.
        private const int _MaxDatabaseBuildTime = 60 * 1000;  // Maximum of 60 seconds to build database.

        #endregion

        #region Member Data
        // These data are all thread safe.

        // Instance - not reference counted, because it is pretty expensive due to the key storage and index sizes.
        // We only ever want one per API invocation for a configuration.
        private ApiFieldFactory _fieldFactoryInstance = null;
        private readonly System.Threading.AutoResetEvent _arEvent;
        private readonly System.Threading.Thread _databaseThread;

        // Database folder
        private readonly string _rootBbfieldsFolder;
        private readonly string _rootMetadataDatabaseFolder;

        // TableEncoding
        private readonly System.Text.Encoding _textEncoding;

        // Metadata service status.
        private MetadataStatus _metadataStatus = MetadataStatus.Unknown;

        private MetadataException _lastError = null;

        private readonly object _fieldFactoryInstanceLock = new object();


        // Is the instance valid (or has it been disposed).
        private System.Int32 _isDisposed = 0; // atomically updated thru methods on Interlocked class. 

        // Cross-process mutex used for synchronizing access to MetaDataDatabase files.
        private System.Threading.Mutex _databaseBuilderMutex = null;

        #endregion

        #region c'tor and IDisposable implementation

        /// <summary>
        /// Fails immediately if the three source tables cannot be read. It then picks the database
        /// folder and starts the background builder, blocking until that thread has tried to create
        /// the named mutex, for at most _MaxDatabaseBuildTime.
        /// </summary>
        public ApiFieldFactoryDatabaseBuilder(string rootBbfieldsFolder, Encoding textEncoding)
        {
            // Check if bbfields is accessible - if not, fail because we cannot generate a database.
            if (!IsBbfieldsAccessible(rootBbfieldsFolder, textEncoding))
            {
                throw new MetadataException(MetadataException.MetadataExceptionCategory.BbfieldsTablesError,
                    "Bbfields table components in {0}, for encoding {1} are missing or corrupt. Metadata service cannot work.", rootBbfieldsFolder, textEncoding);
            }

            // From here on every path is built by plain concatenation, so the folder must end in a
            // backslash.
            _rootBbfieldsFolder = NormalizeFolderName(rootBbfieldsFolder);
            _textEncoding = textEncoding;

            // Check to see if we can write to the bbfields folder... if not, get the temp folder, which we will always write to.
            _rootMetadataDatabaseFolder = GetRootMetadataDatabaseFolder(_rootBbfieldsFolder, _textEncoding);

            _metadataStatus = MetadataStatus.Unknown;

            // Start thread.
            _arEvent = new AutoResetEvent(false);
            // The build runs on a background thread so that a process exit is not blocked by a
            // thread that holds the cross-process mutex.
            _databaseThread = new System.Threading.Thread(InitialDatabaseCreationThread);
            _databaseThread.IsBackground = true;
            _databaseThread.Start();

            // Did the thread even start?
            bool rc = _arEvent.WaitOne(_MaxDatabaseBuildTime, true);

            // Done with this event.
            _arEvent.Close();

            // A timeout here means the builder thread never signalled. The error is stored and
            // then thrown below together with a mutex-creation error.
            if (!rc)
            {
                _lastError = new MetadataException("Timed out waiting for database factory thread to start.");

            }

            // _lastError can be set by the builder thread before it signals, for example when the
            // named mutex could not be created. In that case construction fails.
            if (null != _lastError)
            {
                throw _lastError;
            }
        }

        /// <summary>
        /// Runs its body only once, guarded by the Interlocked flag. Each close or dispose is
        /// wrapped separately so that one failure does not skip the rest.
        /// </summary>
        public void Dispose()
        {
            // Only once!
            if (0 == Interlocked.CompareExchange(ref _isDisposed, 1, 0))
            {
                if (_arEvent != null)
                {
                    try
                    {
                        _arEvent.Close();
                    }
                    catch (System.Exception) { /*NOP*/ }
                }

                if (_databaseBuilderMutex != null)
                {
                    try
                    {
                        _databaseBuilderMutex.Close();
                    }
                    catch (System.Exception) { /*NOP*/ }
                }

                // The factory is disposed under the same lock GetFieldFactory uses to create it,
                // so a concurrent creation and this disposal do not interleave inside the lock.
                if (_fieldFactoryInstance != null)
                {
                    lock (_fieldFactoryInstanceLock)
                    {
                        try
                        {
                            _fieldFactoryInstance.Dispose();
                        }
                        catch (System.Exception) { /*NOP*/ }

                        _fieldFactoryInstance = null;
                    }
                }
            }
        }

        #endregion

        #region IFieldFactoryBuilder implementation

        public MetadataStatus MetadataStatus
        {
            get { return _metadataStatus; }
        }

        /// <summary>
        /// Returns the shared factory and creates it on first use. Returns null once disposed. The
        /// first caller may block for up to the timeout on the cross-process mutex, and then for a
        /// rebuild.
        /// </summary>
        public IFieldFactory GetFieldFactory(int timeout)
        {
            // If we are dead, return a null factory.
            if (1 == _isDisposed)
            {
                return null;
            }

            // Unlocked first check, repeated under the lock below, so that only one thread reads
            // the database and builds the factory.
            if (_fieldFactoryInstance == null)
            {
                // The call to read the local database that creates the fieldfactory can (potentially) wait it's entire timeout period
                // to acquire the database builder mutex, then actually create the database - needs to be serialized - it is expensive.

                System.IO.FileStream metaMetadata = null;
                Dictionary<short, string> categoryIdToNameMap = null;
                ApiFieldFactoryDatabaseIndices databaseIndices = null;

                try
                {
                    lock (_fieldFactoryInstanceLock)
                    {
                        // Lost the race on initial creation.
                        if (_fieldFactoryInstance == null)
                        {
                            // Takes the mutex, rebuilds if needed, and opens the database stream,
                            // category map and indices. The stream and indices stay open and
                            // become owned by the factory.
                            ReadLocalDatabase(timeout, out metaMetadata, out categoryIdToNameMap, out databaseIndices);

                            // We are racing MetaDataService Dispose here - if we got to here, we have a lock
                            // on the metadata database folder and all files, so if we fail, we are not
                            // stopping the cleanup - we have the lock. If we win this race, then all of the
                            // cleanup will be taken care of below.
                            _fieldFactoryInstance = new ApiFieldFactory(_rootMetadataDatabaseFolder, _textEncoding, metaMetadata, categoryIdToNameMap, databaseIndices);
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException tae)
                {
                    _lastError = new MetadataException(tae, "Thread aborted: {0}", tae.Message);
                    // Any failure marks the service Unavailable and keeps the error for LastError
                    // before rethrowing.
                    _metadataStatus = MetadataStatus.Unavailable;
                    throw;
                }
                catch (MetadataException mdex)
                {
                    _lastError = mdex;
                    _metadataStatus = MetadataStatus.Unavailable;
                    throw;
                }
                catch (System.Exception ex)
                {
                    _lastError = new MetadataException(ex, "Unhandled exception caught {0} while creating FieldFactory.", ex.Message);
                    _metadataStatus = MetadataStatus.Unavailable;
                    throw _lastError;
                }
                finally
                {
                    // We are racing MetaDataService Dispose here - if we got to here, we have a lock
                    // on the metadata database folder and all files, so if we fail, we are not
                    // stopping the cleanup - we have the lock. If we win this race, then all of the
                    // cleanup will be taken care of below. If we lose the race, the caller handles
                    // a null FieldFactory.
                    if (_fieldFactoryInstance == null)
                    {
                        if (metaMetadata != null)
                        {
                            metaMetadata.Dispose();
                        }

                        if (databaseIndices != null)
                        {
                            databaseIndices.Dispose();
                        }
                    }
                }
            }

            // Status becomes Available only when a factory exists, including on later calls that
            // reuse the cached one.
            if (_fieldFactoryInstance != null)
            {
                _metadataStatus = MetadataStatus.Available;
            }

            return _fieldFactoryInstance;
        }

        public MetadataException LastError
        {
            get
            {
                return _lastError;
            }
        }

        /// <summary>
        /// Retrieves any errors encountered while creating the cache.
        /// </summary>
        /// <returns>A list of <c>FieldExceptionItem</c> structures housing information about errors encountered
        /// while parsing the <c>bbfields.tbl</c> when the current cache file was compiled.
        /// </returns>
        /// <remarks>When the cache is created, any errors encountered (or bbfields table entries that were skipped) are
        /// persisted to a sibling file in the cache folder. This method expose the cache exceptions in managable
        /// same format.
        /// </remarks>
        public FieldExceptionItem[] GetCacheExceptionList()
        {
            // This method reads using the current thread's encoding, not the encoding this
            // instance was built with. The file name depends on the code page, so the two can
            // differ.
            string exceptionFile = GetDatabaseExceptionsFileName(_rootMetadataDatabaseFolder, MetadataUtils.CurrentThreadEncoding);
            List<FieldExceptionItem> items = null;
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new MetadataDeserializationBinder();
            try
            {
                using (Stream exFileStream = File.Open(exceptionFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The binder restricts which types deserialization may produce. A missing,
                    // unreadable or wrongly typed file yields an empty array rather than an
                    // exception.
                    items = bf.Deserialize(exFileStream) as List<FieldExceptionItem>;
                }
            }
            catch (System.Exception)
            {
                // NOP - we will land in the if (null == itemps) case if we encounterer an error.
            }

            if (null == items)
            {
                items = new List<FieldExceptionItem>();
            }
            return items.ToArray();
        }

        #endregion

        #region private

        /// <summary>
        /// Checks (and creates if necessary) the local metadata database.
        /// </summary>
        /// <remarks>
        /// Starts up a thread to read the service and/or create the Metadata database.
        /// If there is a metadata database current in the rootApiReferenceDataFolder, do nothing and return.
        /// If there is not a database, or the database is out of date, create the database.
        /// </remarks>
        private void InitialDatabaseCreationThread()
        {
            // VERY IMPORTANT: Since we are holding a cross-process Mutex during database creation on startup in this thread in at least some scenarios this thread needs to be created
            // as a background thread (IsBackground = true). This is because THIS RETAINS OUR PROCESS POLICY ABOUT STOPPING CONDITIONS, which is 
            // to never block on finalization for thread processes, because in some circumstances this can deadlock the process user thread (See MSKB 894595).
            // This said, we are so high in the chain (and so slow at doing this here vs. the old method on every bring up) that we are relying on DEVENV to kill this 
            // background thread when a xaum client signals exit via shutdown). If this is not the case, the release mutex in finally protects any other processes
            // (and we protect in this process by using the WaitOne method on the mutex object rather than the release).

            bool hasCreatedMutex = false;

            try
            {
                // Try to acquire a named mutex - if we succeed, set the event and continue, else exit.
                try
                {
                    // With initiallyOwned true, this thread owns the mutex only if this call
                    // created it, and hasCreatedMutex reports which case applies. If the mutex
                    // already existed, this process does not own it.
                    _databaseBuilderMutex = new Mutex(true, _DatabaseStatusMutexName, out hasCreatedMutex);
                }
                catch (System.Exception ex)
                {
                    string ts = string.Format("The MetadataService is unable to create a named mutex {0} for User:{1} reason:{2}. Will continue to process in unprotected mode. This is a serious problem and needs to be addressed.", _DatabaseStatusMutexName, System.Environment.UserName, ex.ToString());
                    MetadataUtils.LogMessage(System.Diagnostics.TraceLevel.Error, ex, ts);
                    // On failure _databaseBuilderMutex stays null, and every later WaitOne and
                    // ReleaseMutex call is skipped, so builds run without cross-process exclusion.
                    _lastError = new MetadataException(MetadataException.MetadataExceptionCategory.SystemResourceError, ex, ts);
                    // NOP - just continue.
                }

                // Set the event now, allow the foreground (RequestThread) code to proceed.
                try
                {
                    // Signals the waiting constructor as soon as the mutex question is settled,
                    // before the possibly long build, so construction does not wait for the build
                    // itself.
                    _arEvent.Set();
                }
                catch (System.Exception)
                { /*NOP*/ }

                // Create the database, if needed.  This could take some time, so be careful in mixed mode!
                try
                {
                    if (hasCreatedMutex)
                    {
                        // Only the creating process builds at startup. CheckAndCreateLocalDatabase
                        // calls WaitOne again on the mutex this thread already owns. Mutexes are
                        // re-entrant, and each wait is matched by its own release.
                        CheckAndCreateLocalDatabase();
                    }

                    // return - release the mutex for someone else.
                    return;
                }
                catch (System.Exception ex)
                {
                    MetadataUtils.LogMessage(System.Diagnostics.TraceLevel.Warning, ex, "An exception occurred on the Metadata Service database creation thread.");
                    return;
                }
            }
            finally
            {
                // Release - we always do this if we created the mutex.
                try
                {
                    if (hasCreatedMutex)
                    {
                        // Releases the initial ownership taken by the constructor-style Mutex
                        // call. Without this release other processes would wait until this thread
                        // ended, when the mutex would be abandoned.
                        _databaseBuilderMutex.ReleaseMutex();
                    }
                }
                catch (System.Exception ex)
                {
                    MetadataUtils.LogMessage(System.Diagnostics.TraceLevel.Warning, ex, "An exception occurred while releasing databaseBuilderMutex on the Metadata Service database creation thread.");
                }
            }
        }

        /// <summary>
        /// Tests for the metadata database to exist at root and rebuilds it if needed
        /// </summary>
        private void CheckAndCreateLocalDatabase()
        {
            bool hasMadeDbCurrent = false;

            // If we get data, we have taken the lock.
            bool hasTakenLock = false;
            bool thereWasSomethingToDo = false;

            try
            {
                // This caller holds the lock while reading bbfields.tbl and persisting the new database.
                if (null != _databaseBuilderMutex)
                {
                    // Waits at most 60 seconds. On timeout it throws, with the category
                    // MetadataDatabaseError.
                    hasTakenLock = _databaseBuilderMutex.WaitOne(_MaxDatabaseBuildTime, false);
                    if (!hasTakenLock)
                    {
                        throw new MetadataException(MetadataException.MetadataExceptionCategory.MetadataDatabaseError,
                            "Timed out after {0} milliseconds waiting to build Metadata database.", _MaxDatabaseBuildTime);
                    }
                }

                thereWasSomethingToDo = DoesLocalDatabaseNeedToBeRebuilt(_rootBbfieldsFolder, _rootMetadataDatabaseFolder, _textEncoding);
                if (thereWasSomethingToDo)
                {
                    MetadataUtils.LogMessage("MetadataService will create  new database in folder {0}.", _rootMetadataDatabaseFolder);

                    // Need to rebuild the local Metadata.
                    CreateLocalDatabase(_rootBbfieldsFolder, _rootMetadataDatabaseFolder, _textEncoding);
                    hasMadeDbCurrent = true;

                    // Status is set to Available only after a rebuild here. When nothing needed
                    // doing, the status is left unchanged.
                    _metadataStatus = MetadataStatus.Available;

                    // If we make the current database, let's knock down the GC to save resident set size.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
            }
            catch (System.Threading.ThreadAbortException tae)
            {
                _lastError = new MetadataException(MetadataException.MetadataExceptionCategory.SystemResourceError,
                    tae, "CreateLocalDatabaseSafe: thread aborted.");
                _metadataStatus = MetadataStatus.Unavailable;
                throw;
            }
            catch (MetadataException ex)
            {
                _lastError = ex;
                _metadataStatus = MetadataStatus.Unavailable;
                throw;
            }
            catch (System.Exception ex)
            {
                _lastError = new MetadataException(MetadataException.MetadataExceptionCategory.MetadataDatabaseError, ex,
                    "Exception caught ({0}) while creating metadata database.", ex.Message);
                _metadataStatus = MetadataStatus.Unavailable;
                throw;
            }
            finally
            {
                // Release a lock if we took it.
                if (hasTakenLock)
                {
                    try
                    {
                        if (null != _databaseBuilderMutex)
                        {
                            // Releases only the wait taken in this method. Any outer ownership
                            // held by the caller is left for the caller to release.
                            _databaseBuilderMutex.ReleaseMutex();
                        }
                    }
                    catch (System.Exception)
                    {
                        // NOP
                    }
                }

                if (thereWasSomethingToDo)
                {
                    if (!hasMadeDbCurrent)
                    {
                        // thereWasSomethingToDo without hasMadeDbCurrent means the rebuild threw.
                        // _lastError was set in one of the catch blocks above.
                        MetadataUtils.LogMessage(System.Diagnostics.TraceLevel.Error, _lastError, "MetadataService failed to create new database in folder {0}", _rootMetadataDatabaseFolder);
                    }
                    else
                    {
                        MetadataUtils.LogMessage("MetadataService successfully created new database in folder {0}.", _rootMetadataDatabaseFolder);

                        FieldExceptionItem[] exceptions = GetCacheExceptionList();

                        if (0 != exceptions.Length)
                        {
                            TraceLevel tl = TraceLevel.Warning;
                            // More than 25 skipped entries is logged as an error instead of a
                            // warning. Only the first 100 entries are listed individually.
                            if (exceptions.Length > 25)
                            {
                                tl = TraceLevel.Error;
                            }

                            MetadataUtils.LogMessage(tl, "{0} invalid entries were found in the input bbfields.tbl and have been discarded.", exceptions.Length);

                            // Dump first 100!
                            int count = 0;
                            foreach (FieldExceptionItem fei in exceptions)
                            {
                                MetadataUtils.LogMessage(TraceLevel.Warning, "Mnemonic:{0} ReferenceId:0x{1:X} category:{2}. reason:{3}", fei.Mnemonic, fei.ApiReferenceId, fei.CategoryName, fei.ErrorDescription);
                                count++;
                                if (count >= 100)
                                {
                                    break;
                                }
                            }
                        }

                    }
                }
            }
            return;
        }

        /// <summary>
        /// Checks the local database files for existing locks
        /// </summary>
        /// <param name="rootMetadataFolder">The root metadata folder.</param>
        /// <param name="encoding">The encoding.</param>
        /// <returns>
        /// true - we are locked out of some or all of the files, ReadLocalDatabase the old ones until next time.<br/>
        /// false - all files are accessible.
        /// </returns>
        private static bool AreAnyExistingMetadataDatabaseFilesLocked(string rootMetadataFolder, Encoding encoding)
        {
            bool anyLocked = false;
            // Check for locks on the metadata database, if any data is there.
            // Block if we get an io exception while reading from our new location, we can't do the file move or resync cache.
            string[] checkFiles = new string[]{GetCategoryTableFileName(rootMetadataFolder, encoding),
                                                   GetDatabaseExceptionsFileName(rootMetadataFolder, encoding),
                                                   GetDatabaseFileName(rootMetadataFolder, encoding),
                                                   GetMnemonicIndex1FileName(rootMetadataFolder, encoding),
                                                   GetMnemonicIndex2FileName(rootMetadataFolder, encoding),
                                                   GetApiIdIndex1FileName(rootMetadataFolder, encoding),
                                                   GetApiIdIndex2FileName(rootMetadataFolder, encoding)
                                                };

            foreach (string f in checkFiles)
            {
                if (File.Exists(f))
                {
                    Stream s = null;
                    try
                    {
                        // Open for full read/write to test if someone has the file locked.
                        s = File.Open(f, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
                        s.ReadByte();
                        s.Close();
                    }
                    catch (System.Exception ex)
                    {
                        anyLocked = true;
                        MetadataUtils.LogMessage(TraceLevel.Info, ex, "Metadata database file:{0} is not accessible, reason:{1}.", f, ex.Message);
                        break;
                    }
                    finally
                    {
                        if (null != s)
                        {
                            s.Dispose();
                        }
                    }
                }
            }
            return anyLocked; // false - didn't generate an exception - file was not locked.
        }

        /// <summary>
        /// Holds the mutex while bringing the database up to date, then releases it before opening
        /// the files. On any failure the stream and indices are disposed and the out values are not
        /// usable.
        /// </summary>
        private void ReadLocalDatabase(int timeout, out FileStream persistedMetadataStream, out Dictionary<short, string> categoryIdToNameMap, out ApiFieldFactoryDatabaseIndices databaseIndices)
        {
            bool instancesOk = false;

            // If we get data, we have taken the lock.
            bool hasTakenLock = false;

            persistedMetadataStream = null;
            databaseIndices = null;

            // Deserializers - only used here, so we don't need to pay the IL gen cost for the static methods
            // to create them. This should be safe from deadlock here, since the parent method that calls this for every field factory is
            // itself locked.
            BinaryFormatter bfTsm = new BinaryFormatter();
            bfTsm.Binder = new MetadataDeserializationBinder();

            try
            {
                if (null != _databaseBuilderMutex)
                {
                    // Waits for the caller's timeout, not for _MaxDatabaseBuildTime. A timeout
                    // throws SystemResourceError.
                    hasTakenLock = _databaseBuilderMutex.WaitOne(timeout, false);
                    if (!hasTakenLock)
                    {
                        throw new MetadataException(MetadataException.MetadataExceptionCategory.SystemResourceError,
                            "Timed out after {0} milliseconds waiting to acquire exclusive access to the metadata database.", timeout);
                    }
                }

                try
                {
                    // If the database needs to be updated and we have both files unlocked at this time, update it.
                    if (DoesLocalDatabaseNeedToBeRebuilt(_rootBbfieldsFolder, _rootMetadataDatabaseFolder, _textEncoding))
                    {
                        // If another process holds the database files, the stale database is used
                        // as it is, and a rebuild is left for a later call.
                        bool isLocked = AreAnyExistingMetadataDatabaseFilesLocked(_rootMetadataDatabaseFolder, _textEncoding);
                        if (isLocked)
                        {
                            // We can't update the database on disk now - this is an alert!
                            MetadataUtils.LogMessage(TraceLevel.Warning, "Metadata database is out of date, but cannot be rebuilt at this time because another process has the database files locked.");
                        }
                        else
                        {
                            CheckAndCreateLocalDatabase();
                        }
                    }

                    // We are done updating the local database (and holding the mutex while doing so).
                    if (null != _databaseBuilderMutex)
                    {
                        // The mutex is released here on success, and hasTakenLock is cleared so
                        // that the finally block below does not release it a second time.
                        _databaseBuilderMutex.ReleaseMutex();
                    }
                    hasTakenLock = false;
                }
                catch (System.IO.IOException ioex)
                {
                    // File system error.
                    throw new MetadataException(MetadataException.MetadataExceptionCategory.MetadataDatabaseError, ioex,
                        "IoException thrown while creating local database. Folder:{0} Error:{1}", _rootMetadataDatabaseFolder, ioex.Message);
                }
                catch (MetadataException)
                {
                    throw;
                }
                catch (System.UnauthorizedAccessException uaex)
                {
                    throw new MetadataException(MetadataException.MetadataExceptionCategory.MetadataDatabaseError, uaex,
                        "UnauthorizedAcess Exception thrown while creating local database {0}", uaex.Message);
                }
                catch (System.Exception ex)
                {
                    throw new MetadataException(MetadataException.MetadataExceptionCategory.MetadataDatabaseError, ex,
                        "Exception thrown while creating local datbase: {0}", ex.Message);
                }

                // At this point, the universe has been synchronized - let's get all of the objects.
                // Construct and cache the main database stream (won't close it - keep it cached)
                // The streaming deserializer just jumps to the object it needs from this.
                try
                {
                    // The stream stays open with read sharing only, which blocks other writers to
                    // this file while the factory lives.
                    persistedMetadataStream = File.Open(GetDatabaseFileName(_rootMetadataDatabaseFolder, _textEncoding), FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                catch (System.Exception ex)
                {
                    throw new MetadataException(MetadataException.MetadataExceptionCategory.MetadataDatabaseError,
                        ex, "Failed to open field metadata cache file, filename:{0}. Reason:{1}", GetDatabaseFileName(_rootMetadataDatabaseFolder, _textEncoding), ex.Message);
                }

                // Construct and cache the category Id -> category string table. 
                try
                {
                    using (Stream catTable = File.Open(GetCategoryTableFileName(_rootMetadataDatabaseFolder, _textEncoding), FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        categoryIdToNameMap = bfTsm.Deserialize(catTable) as Dictionary<short, string>;
                    }
                }
                catch (System.Exception ex)
                {
                    throw new MetadataException(MetadataException.MetadataExceptionCategory.MetadataDatabaseError,
                        ex, "Failed to load field metadata category table, filename: {0}. Reason: {1}", GetCategoryTableFileName(_rootMetadataDatabaseFolder, _textEncoding), ex.Message);
                }

                // Construct and cache indices into the database.
                try
                {
                    databaseIndices = new ApiFieldFactoryDatabaseIndices(GetMnemonicIndex1FileName(_rootMetadataDatabaseFolder, _textEncoding),
                        GetMnemonicIndex2FileName(_rootMetadataDatabaseFolder, _textEncoding),
                        GetApiIdIndex1FileName(_rootMetadataDatabaseFolder, _textEncoding),
                        GetApiIdIndex2FileName(_rootMetadataDatabaseFolder, _textEncoding));
                }
                catch (MetadataException)
                {
                    throw;
                }
                catch (System.Exception ex)
                {
                    throw new MetadataException(MetadataException.MetadataExceptionCategory.MetadataDatabaseError,
                        ex, "Failed to load ApiReferenceIdToMnemonic index, filenames:{0},{1},{2},{3}. Reason:{4}", GetMnemonicIndex1FileName(_rootMetadataDatabaseFolder, _textEncoding), GetMnemonicIndex2FileName(_rootMetadataDatabaseFolder, _textEncoding), GetApiIdIndex1FileName(_rootMetadataDatabaseFolder, _textEncoding), GetApiIdIndex2FileName(_rootMetadataDatabaseFolder, _textEncoding), ex.Message);
                }

                // Did we get all of these instances OK if we make it here - we can return them.
                instancesOk = true;
            }
            finally
            {
                // Release a lock if we took it.
                if (hasTakenLock)
                {
                    try
                    {
                        if (null != _databaseBuilderMutex)
                        {
                            _databaseBuilderMutex.ReleaseMutex();
                        }
                    }
                    catch (System.Exception)
                    {
                        // NOP
                    }
                }

                if (!instancesOk)
                {
                    // Clean up resources on error in this method - we don't support any of these if we didn't get
                    // all of the parts.
                    if (null != persistedMetadataStream)
                    {
                        persistedMetadataStream.Dispose();
                    }

                    if (null != databaseIndices)
                    {
                        databaseIndices.Dispose();
                    }
                }
            }
        }
        #endregion

        #region private static methods

        #region private static methods file naming support.
        /// <summary>
        /// Each database file name includes the code page, so each encoding has its own database in
        /// the same folder. For example, folder C:\data with code page 1252 gives
        /// C:\data\bbfmeta.1252.prf. An empty or null folder gives a bare relative name.
        /// </summary>
        public static string GetUserPreferencesFileName(string folder, System.Text.Encoding encoding)
        {
            if (null == folder || folder.Length <= 0)
            {
                return string.Format("bbfmeta.{0}.prf", encoding.CodePage.ToString());
            }

            return string.Format("{0}bbfmeta.{1}.prf", NormalizeFolderName(folder), encoding.CodePage.ToString());
        }

        public static string GetTempPathRoot()
        {
            // Always end in \ - easy to prepend the folder without a path munge.

            return System.IO.Path.GetTempPath() + @"Talrotro\api\";
        }

        public static string GetTempFolderName()
        {
            // Guid "N" format is 32 hex digits with no dashes. The X specifier has no effect on a
            // string argument.
            return GetTempPathRoot() + string.Format(@"{0:X}.meta\", Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// A random name, so concurrent write probes never collide with each other or with real
        /// files.
        /// </summary>
        public static string GetTestFileName(string folder)
        {
            string randomName = string.Format("bbf{0}.test", Guid.NewGuid().ToString("N"));

            if (null == folder || folder.Length <= 0)
            {
                return string.Format(@"{0}", randomName);
            }
            return string.Format(@"{0}{1}", NormalizeFolderName(folder), randomName);
        }

        public static string GetCategoryTableFileName(string folder, System.Text.Encoding encoding)
        {
            if (null == folder || folder.Length <= 0)
            {
                return string.Format("bbfmeta.{0}.ctg", encoding.CodePage.ToString());
            }

            return string.Format("{0}bbfmeta.{1}.ctg", NormalizeFolderName(folder), encoding.CodePage.ToString());
        }

        public static string GetMetadataInfoFileName(string folder, System.Text.Encoding encoding)
        {
            if (null == folder || folder.Length <= 0)
            {
                return string.Format("bbfmeta.{0}.inf", encoding.CodePage.ToString());
            }

            return string.Format("{0}bbfmeta.{1}.inf", NormalizeFolderName(folder), encoding.CodePage.ToString());
        }

        public static string GetDatabaseExceptionsFileName(string folder, System.Text.Encoding encoding)
        {
            if (null == folder || folder.Length <= 0)
            {
                return string.Format("bbfmeta.{0}.err", encoding.CodePage.ToString());
            }

            return string.Format("{0}bbfmeta.{1}.err", NormalizeFolderName(folder), encoding.CodePage.ToString());
        }

        public static string GetDatabaseFileName(string folder, System.Text.Encoding encoding)
        {
            if (null == folder || folder.Length <= 0)
            {
                return string.Format("bbfmeta.{0}.dbm", encoding.CodePage.ToString());
            }

            return string.Format("{0}bbfmeta.{1}.dbm", NormalizeFolderName(folder), encoding.CodePage.ToString());
        }

        public static string GetMnemonicIndex1FileName(string folder, System.Text.Encoding encoding)
        {
            if (null == folder || folder.Length <= 0)
            {
                return string.Format("bbfmeta.{0}.im1", encoding.CodePage.ToString());
            }

            return string.Format("{0}bbfmeta.{1}.im1", NormalizeFolderName(folder), encoding.CodePage.ToString());
        }

        public static string GetMnemonicIndex2FileName(string folder, System.Text.Encoding encoding)
        {
            if (null == folder || folder.Length <= 0)
            {
                return string.Format("bbfmeta.{0}.im2", encoding.CodePage.ToString());
            }

            return string.Format("{0}bbfmeta.{1}.im2", NormalizeFolderName(folder), encoding.CodePage.ToString());
        }

        public static string GetApiIdIndex1FileName(string folder, System.Text.Encoding encoding)
        {
            if (null == folder || folder.Length <= 0)
            {
                return string.Format("bbfmeta.{0}.ia1", encoding.CodePage.ToString());
            }

            return string.Format("{0}bbfmeta.{1}.ia1", NormalizeFolderName(folder), encoding.CodePage.ToString());
        }

        public static string GetApiIdIndex2FileName(string folder, System.Text.Encoding encoding)
        {
            if (null == folder || folder.Length <= 0)
            {
                return string.Format("bbfmeta.{0}.ia2", encoding.CodePage.ToString());
            }

            return string.Format("{0}bbfmeta.{1}.ia2", NormalizeFolderName(folder), encoding.CodePage.ToString());
        }

        // Always end a folder name in \ - an empty folder name becomes the root.
        private static string NormalizeFolderName(string folder)
        {
            if (null == folder || folder.Length == 0)
            {
                return @"\";
            }

            if (!folder.EndsWith(@"\"))
            {
                folder += @"\";
            }
            return folder;
        }

        // The Japanese code page uses its own fields table.
        private static string GetBbfieldsTableFileName(string folder, System.Text.Encoding encoding)
        {
            // Code page 932 reads bbfieldsj.tbl. The overrides and extended files have the same
            // name for all encodings.
            string tableName = (932 == encoding.CodePage) ? "bbfieldsj.tbl" : "bbfields.tbl";

            if (null == folder || folder.Length <= 0)
            {
                return tableName;
            }

            return string.Format("{0}{1}", NormalizeFolderName(folder), tableName);
        }

        private static string GetBbfieldsOverridesFileName(string folder, System.Text.Encoding encoding)
        {
            if (null == folder || folder.Length <= 0)
            {
                return "bbfields.ovr";
            }

            return string.Format("{0}bbfields.ovr", NormalizeFolderName(folder));
        }

        private static string GetBbfieldsExtendedDescriptionFileName(string folder, System.Text.Encoding encoding)
        {
            if (null == folder || folder.Length <= 0)
            {
                return "bbfields.ext";
            }

            return string.Format("{0}bbfields.ext", NormalizeFolderName(folder));
        }
        #endregion

        // Utility method used to create metametadata test,  metadata info and the database itself.
        private static bool CanWeReadAnyExistingMetadataFromFolder(string rootBbfieldsFolder, System.Text.Encoding encoding)
        {
            bool hasReadPermission = true;

            // Check to see if we are allowed to read on any of these files.
            string[] checkFiles = new string[]{GetCategoryTableFileName(rootBbfieldsFolder, encoding),
                                                   GetDatabaseExceptionsFileName(rootBbfieldsFolder, encoding),
                                                   GetDatabaseFileName(rootBbfieldsFolder, encoding),
                                                   GetMnemonicIndex1FileName(rootBbfieldsFolder, encoding),
                                                   GetMnemonicIndex2FileName(rootBbfieldsFolder, encoding),
                                                   GetApiIdIndex1FileName(rootBbfieldsFolder, encoding),
                                                   GetApiIdIndex2FileName(rootBbfieldsFolder, encoding)
                                                };

            foreach (string f in checkFiles)
            {
                if (File.Exists(f))
                {
                    Stream s = null;
                    try
                    {
                        // Open for read to test if we can get at the file.
                        s = File.Open(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        s.ReadByte();
                        s.Close();
                    }
                    catch (System.Exception ex)
                    {
                        hasReadPermission = false;
                        MetadataUtils.LogMessage(TraceLevel.Warning, ex, "Metadata database file:{0} is not accessible, reason:{1}.", f, ex.Message);
                        break;
                    }
                    finally
                    {
                        if (null != s)
                        {
                            s.Dispose();
                        }
                    }
                }
            }

            return hasReadPermission;
        }

        // Utility method used to create metametadata test,  metadata info and the database itself.
        private static bool CanWeWriteToFolder(string rootBbfieldsFolder)
        {
            bool hasWritePermission = false;

            // Check to see if we are allowed to write on the bbfields folder - we HAVE to read the original stuff.
            string testFile = GetTestFileName(rootBbfieldsFolder);

            Stream s = null;
            try
            {
                s = File.Open(testFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                s.WriteByte(32);
                s.Close();
                File.Delete(testFile);

                hasWritePermission = true;
            }
            catch (System.Exception ex)
            {
                // NOP - return false if we could not write for any reason.
                MetadataUtils.LogMessage(TraceLevel.Warning, "Cannot write to default API folder: {0}, MetadataDatabase will be built in: {1}. Exception thrown was: {2}", rootBbfieldsFolder, GetTempPathRoot(), ex.ToString());
            }
            finally
            {
                if (null != s)
                {
                    s.Dispose();
                }
            }
            return hasWritePermission;
        }

        /// <summary>
        /// Check for bbfields writability.
        /// </summary>
        /// <param name="rootMetadataFolder"></param>
        /// <returns></returns>
        private static string GetRootMetadataDatabaseFolder(string rootMetadataFolder, System.Text.Encoding encoding)
        {
            // Default to not using bbfields folder.
            bool useNormalRootMetadataFolder = false;

            if (CanWeWriteToFolder(rootMetadataFolder) && CanWeReadAnyExistingMetadataFromFolder(rootMetadataFolder, encoding))
            {
                useNormalRootMetadataFolder = true;
            }

            if (useNormalRootMetadataFolder)
            {
                return rootMetadataFolder;
            }

            // from MSDN
            // The path returned includes the trailing backslash. 
            // Use the Combine method to append another directory or file's name to the returned string.

            // If we could not write or read, just point to non-admin temp.
            string tempPath = GetTempPathRoot();

            try
            {
                System.IO.Directory.CreateDirectory(tempPath);
            }
            catch (System.Exception ex)
            {
                string msg = string.Format("Failed to create temp folder:{0} reason:{1}", tempPath, ex.Message);
                MetadataUtils.LogMessage(TraceLevel.Error, ex, msg);
                throw new MetadataException(MetadataException.MetadataExceptionCategory.MetadataDatabaseError, ex, msg);
            }

            return tempPath;
        }

        // Load the bbfields.tbl and associated files.
        private static void LoadBbfieldsOverridesAndExtendedDescriptions(string rootBbfieldsFolder, Encoding encoding,
            out List<ApiFieldMetadataNormalized> fldTbl, out Dictionary<int, string> extTbl, out Dictionary<int, int[]> ovrTbl,
            out List<FieldExceptionItem> exList)
        {
            // Initialize output first.
            fldTbl = null;
            extTbl = null;
            ovrTbl = null;
            exList = new List<FieldExceptionItem>();
            // If we made it here, we have verified on read that the following are accessible and all files are readable.
            string fieldFile = GetBbfieldsTableFileName(rootBbfieldsFolder, encoding);
            string extendedAsciiFile = GetBbfieldsExtendedDescriptionFileName(rootBbfieldsFolder, encoding);
            string overridesFile = GetBbfieldsOverridesFileName(rootBbfieldsFolder, encoding);

            // Get the data from each of these three files.  Errors will log to exception list, not the main stream.
            try
            {
                fldTbl = LoadFieldsFile(fieldFile, exList, encoding);
            }
            catch (MetadataException)
            {
                throw;
            }
            catch (System.IO.IOException ioex)
            {
                throw new MetadataException(MetadataException.MetadataExceptionCategory.BbfieldsTablesError, ioex, "IO Exception loading:{0} reason:{1}", fieldFile, ioex.Message);
            }
            catch (System.Exception ex)
            {
                throw new MetadataException(MetadataException.MetadataExceptionCategory.BbfieldsTablesError, ex, "Failed loading:{0} Reason:{1}.", fieldFile, ex.Message);
            }

            try
            {
                extTbl = LoadExtendedFile(extendedAsciiFile, exList, encoding);
            }
            catch (MetadataException)
            {
                throw;
            }
            catch (System.IO.IOException ioex)
            {
                throw new MetadataException(MetadataException.MetadataExceptionCategory.BbfieldsTablesError, ioex, "IO Exception loading:{0} reason:{1}", extendedAsciiFile, ioex.Message);
            }
            catch (System.Exception ex)
            {
                throw new MetadataException(MetadataException.MetadataExceptionCategory.BbfieldsTablesError, ex, "Failed loading:{0} Reason:{1}.", extendedAsciiFile, ex.Message);
            }

            try
            {
                ovrTbl = LoadOverridesFile(overridesFile, exList, encoding);
            }
            catch (MetadataException)
            {
                throw;
            }
            catch (System.IO.IOException ioex)
            {
                throw new MetadataException(MetadataException.MetadataExceptionCategory.BbfieldsTablesError, ioex, "IO Exception loading:{0} reason:{1}", overridesFile, ioex.Message);
            }
            catch (System.Exception ex)
            {
                throw new MetadataException(MetadataException.MetadataExceptionCategory.BbfieldsTablesError, ex, "Failed loading:{0} Reason:{1}.", overridesFile, ex.Message);
            }
        }

        // Create a new local database in the rootApiReferenceDataFolder.
        private static void CreateLocalDatabase(string rootBbfieldsFolder, string rootMetadataDatabaseFolder, Encoding encoding)
        {
            // Holds normalized fields table here - entries may be marked obsolete, in which case real representation may be something else.
            List<ApiFieldMetadataNormalized> fldTbl = null;
            // Extended descptions at this point are the only parts of the data that can be long (>255) characters (Level 2 Strings).
            Dictionary<int, string> extTbl = null;
            // Grouped metadata, indexed by mnemonic
            Dictionary<int, int[]> ovrTbl = null;
            // Exceptions from loading bbfields - write to database exception file if there are any. List created on read.
            List<FieldExceptionItem> exList = null;

            // Read the bbfields table, extended descriptions and overrides files.
            // It is up to the caller to check that all of these files exist in the bbfields folder (not necessarily the same folder).
            try
            {
                LoadBbfieldsOverridesAndExtendedDescriptions(rootBbfieldsFolder, encoding, out fldTbl, out extTbl, out ovrTbl, out exList);
            }
            catch (MetadataException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new MetadataException(MetadataException.MetadataExceptionCategory.BbfieldsTablesError, ex, "Unhandled exception thrown while loading bbfields table.");
            }

            // Create the database on disk. Clean out bad stuff first..
            try
            {
                IndexAndPersistLocalDatabase(rootBbfieldsFolder, rootMetadataDatabaseFolder, encoding, fldTbl, extTbl, ovrTbl, exList);
            }
            catch (MetadataException)
            {
                throw;
            }
            catch (System.IO.IOException ioex)
            {
                throw new MetadataException(MetadataException.MetadataExceptionCategory.MetadataDatabaseError, ioex,
                    "IO Exception indexing metadata database at:{0} reason:{1}", rootMetadataDatabaseFolder, ioex.Message);
            }
            catch (System.Exception ex)
            {
                throw new MetadataException(MetadataException.MetadataExceptionCategory.MetadataDatabaseError, ex,
                    "Failed indexing metadata database at:{0} reason:{1}", rootMetadataDatabaseFolder, ex.Message);
            }

            // Cleanup - allow the old file list to be GC'd if we got this far
            if (null != fldTbl)
            {
                fldTbl.Clear();
            }
            if (null != extTbl)
            {
                extTbl.Clear();
            }
            if (null != ovrTbl)
            {
                ovrTbl.Clear();
            }

            return;
        }

        // Lines with fewer than 10 columns are skipped; column parse errors are recorded in the exception list.
        private static List<ApiFieldMetadataNormalized> LoadFieldsFile(string fieldsFileName, List<FieldExceptionItem> exList, Encoding tableEncoding)
        {
            List<ApiFieldMetadataNormalized> fldTbl = new List<ApiFieldMetadataNormalized>();

            // We are safe to read these now because we checked for locks above.
            using (StreamReader sr = new StreamReader(fieldsFileName, tableEncoding))
            {
                // Peek returns -1 at the end of the stream, so the final line is read even without
                // a trailing newline.
                while (sr.Peek() >= 0)
                {
                    string line = sr.ReadLine();
                    string[] columns = line.Split('|');

                    // Invalid lines just get skipped silently
                    if (columns.Length >= 10)
                    {
                        short categoryId = 0;
                        string cagegoryName = null;
                        short subcategoryId = 0;
                        string subcategoryName = null;
                        int apiReferenceId = 0;
                        string description = null;
                        string mnemonic = null;
                        FieldMarketApplicabilityMask marketMask = FieldMarketApplicabilityMask.None; // 0 bits indicate ad hoc types
                        FieldFunctionalApplicablilityMask functionalMask = FieldFunctionalApplicablilityMask.None;  // 0 Bits indicate ad hoc types. 
                        short fieldTypeEnum = 0; // indicates data type, if we care (default, unused types, we don't).
                        bool isObsolete = false;

                        for (int i = 0; i < columns.Length; ++i)
                        {
                            // Each column is parsed on its own. A bad column adds one exception
                            // entry, leaves that field at its default value, and the row is still
                            // added.
                            try
                            {
                                switch (i)
                                {
                                    case 0: // Category id
                                        categoryId = short.Parse(columns[i], NumberStyles.Integer);
                                        break;
                                    case 1: // Category name
                                        cagegoryName = columns[i];
                                        break;
                                    case 2: // Sub category id
                                        subcategoryId = short.Parse(columns[i], NumberStyles.Integer);
                                        break;
                                    case 3: // Sub category name
                                        subcategoryName = columns[i];
                                        break;
                                    case 4: // Api reference id
                                        // The reference id is hex without a prefix, so "1A" parses
                                        // to 26 and "0x1A" fails.
                                        apiReferenceId = int.Parse(columns[i], NumberStyles.HexNumber);
                                        break;
                                    case 5: // Description
                                        description = columns[i];
                                        break;
                                    case 6: // Mnemonic
                                        mnemonic = ApiField.NormalizeMnemonic(columns[i]);
                                        break;
                                    case 7: // Market applicability
                                        marketMask = (FieldMarketApplicabilityMask)short.Parse(columns[i], NumberStyles.Integer);
                                        break;
                                    case 8: // Functional applicability
                                        functionalMask = (FieldFunctionalApplicablilityMask)short.Parse(columns[i], NumberStyles.Integer);
                                        break;
                                    case 9: // Data type - 8 is static data
                                        fieldTypeEnum = short.Parse(columns[i], NumberStyles.Integer);
                                        // Data type 8 also sets the Static bit on top of whatever
                                        // functional mask column 8 supplied.
                                        if (fieldTypeEnum == 8)
                                        {
                                            functionalMask |= FieldFunctionalApplicablilityMask.Static;
                                        }
                                        break;
                                    // Ignore the rest.
                                    default:
                                        break;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                // decade old - salvage what we can.
                                exList.Add(new FieldExceptionItem(string.Format("Exception thrown while processing bbfields table input line: {0}", line),
                                    mnemonic, // may be null
                                    apiReferenceId, // may be 0
                                    cagegoryName, // may be null
                                    ex.ToString()));
                            }
                        }

                        // Category 999 holds the obsolete fields.
                        isObsolete = categoryId == 999;

                        // Rows are added even if some columns failed, so the mnemonic may be null
                        // and the id may be 0.
                        fldTbl.Add(new ApiFieldMetadataNormalized(mnemonic,
                                            apiReferenceId,
                                            marketMask,
                                            functionalMask,
                                            fieldTypeEnum,
                                            isObsolete,
                                            categoryId,
                                            cagegoryName,
                                            subcategoryId,
                                            subcategoryName,
                                            description));
                    }
                }
            }

            return fldTbl; // Caller holds the list.
        }

        // Only lines with exactly two columns (hex id and description) are taken.
        private static Dictionary<int, string> LoadExtendedFile(string extendedFileName, List<FieldExceptionItem> exList, Encoding tableEncoding)
        {
            Dictionary<int, string> extDict = new Dictionary<int, string>();
            // We are safe to read these now because we checked for locks above.
            using (StreamReader sr = new StreamReader(extendedFileName, tableEncoding))
            {
                while (sr.Peek() >= 0)
                {
                    // A description that contains '|' splits into more than two parts, and that
                    // row is skipped without an exception entry. Lines with a non-hex id are
                    // skipped the same way.
                    string[] pair = sr.ReadLine().Split('|');
                    int apiReferenceId;
                    if (2 == pair.Length && int.TryParse(pair[0], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out apiReferenceId))
                    {
                        // For duplicate ids the first description is kept, and later ones are
                        // recorded as exceptions.
                        if (extDict.ContainsKey(apiReferenceId))
                        {
                            exList.Add(new FieldExceptionItem(string.Format("Duplicate ApiReferenceId in Extended descriptions table: {0:x}", apiReferenceId), "", apiReferenceId, "", ""));
                        }
                        else
                        {
                            extDict.Add(apiReferenceId, pair[1]);
                        }
                    }
                }
            }
            return extDict;
        }

        private static Dictionary<int, int[]> LoadOverridesFile(string overridesFileName, List<FieldExceptionItem> exList, Encoding encoding)
        {
            Dictionary<int, int[]> ovrTbl = new Dictionary<int, int[]>();
            // We are safe to read these now because we checked for locks above.
            using (StreamReader sr = new StreamReader(overridesFileName, encoding))
            {
                while (sr.Peek() >= 0)
                {
                    string line = sr.ReadLine();
                    string[] columns = line.Split('|');
                    int keyId;

                    // Is there a key ID at all - were there any groups?  Number of groups is variable?
                    if (0 != columns.Length && int.TryParse(columns[0], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out keyId))
                    {
                        if (ovrTbl.ContainsKey(keyId))
                        {
                            exList.Add(new FieldExceptionItem(string.Format("Duplicate ApiReferenceId in Override table:{0:X}", keyId), "", keyId, "", ""));
                        }
                        else
                        {
                            // Up to max number of replaced references, but never longer than original num columns
                            List<int> tmpIds = new List<int>(line.Length);

                            // Fill in data - take every column that parses as a hex id.
                            for (int col = 1; col < columns.Length; ++col)
                            {
                                int val;
                                if (int.TryParse(columns[col], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out val))
                                {
                                    tmpIds.Add(val);
                                }
                            }

                            // Should never happen, but can if the table gets corrupted.  If we make it here with no new ids, the table is bad.
                            if (tmpIds.Count > 0)
                            {
                                ovrTbl.Add(keyId, tmpIds.ToArray());
                            }
                        }
                    }
                }
            }
            return ovrTbl;
        }

        /// <summary>
        /// Rebuilds every database file from the parsed tables. The order matters: the old files
        /// are deleted first, then the database, exceptions and category files are written, then
        /// both index pairs, and the info file comes last. Because the info file is written last,
        /// an interrupted build leaves no info file, so IsMetadataInfoCurrent returns false and the
        /// next check triggers another rebuild.
        /// </summary>
        private static void IndexAndPersistLocalDatabase(string rootBbfieldsFolder, string rootMetadataDatabaseFolder, Encoding encoding,
                                                         List<ApiFieldMetadataNormalized> fldTbl, Dictionary<int, string> extTbl, Dictionary<int, int[]> ovrTbl, List<FieldExceptionItem> exList)
        {
            // First, delete the old files in the metadatadb folder.
            DeleteDatabaseFiles(rootMetadataDatabaseFolder, encoding);

            // Create database name paths
            string categoryTableFileName = GetCategoryTableFileName(rootMetadataDatabaseFolder, encoding);
            string databaseExceptionFileName = GetDatabaseExceptionsFileName(rootMetadataDatabaseFolder, encoding);
            string metadataBinaryFileName = GetDatabaseFileName(rootMetadataDatabaseFolder, encoding);
            string mnemonicIndex1FileName = GetMnemonicIndex1FileName(rootMetadataDatabaseFolder, encoding);
            string mnemonicIndex2FileName = GetMnemonicIndex2FileName(rootMetadataDatabaseFolder, encoding);
            string apiIdIndex1BinaryFileName = GetApiIdIndex1FileName(rootMetadataDatabaseFolder, encoding);
            string apiIdIndex2BinaryFileName = GetApiIdIndex2FileName(rootMetadataDatabaseFolder, encoding);

            // Get version information from the table itself for the info.
            string version = string.Empty;

            // Create open functions for the output files that are created.
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new MetadataDeserializationBinder();

            // A dictionary  of apiMetameta-metadata by mnemonic string for the current locale.
            Dictionary<string, int[]> mnemonicIndex = new Dictionary<string, int[]>(fldTbl.Count);

            // A dictionary of current ApiReferenceId -> string for the current locale - supports IDX2 creation. Needed for proper obsolete resolution.
            Dictionary<int, string> apiIdIndex = new Dictionary<int, string>();

            // A dictionary of obsolete ApiReferenceId -> string for the current locale - supports IDX2 creation. Needed for proper obsolete resolution.
            Dictionary<int, string[]> obsoleteIndex = new Dictionary<int, string[]>();

            // A dictionary of from category string to category Id for the current locale.
            Dictionary<short, string> categoryIdToStringTable = new Dictionary<short, string>();

            // We do this first, since the second parts are serialized in a specific order - we need to load all data first - it's easier to go through
            // the list twice, because we have the ordering index information needed to make the filter on second pass. This gives us the obsolete/current state.
            foreach (ApiFieldMetadataNormalized fn in fldTbl)
            {
                if (fn.IsObsolete)
                {
                    string[] obs;

                    // Several obsolete mnemonics can share one id. The array grows by one for
                    // each: two obsolete rows with id 0x1A give { first, second }, in file order.
                    if (obsoleteIndex.TryGetValue(fn.ApiReferenceId, out obs))
                    {
                        // Copy them all over, add this one.
                        string[] tmpObs = new string[obs.Length + 1];
                        obs.CopyTo(tmpObs, 0);
                        tmpObs[obs.Length] = fn.Mnemonic;
                        obsoleteIndex[fn.ApiReferenceId] = tmpObs;  // Replace it in index.
                    }
                    else
                    {
                        // Create a new obsolete entry.
                        string[] obsNew = new string[1];
                        obsNew[0] = fn.Mnemonic;
                        obsoleteIndex[fn.ApiReferenceId] = obsNew;
                    }
                }
                else if (!apiIdIndex.ContainsKey(fn.ApiReferenceId))  // Obsolete entries may share their ID with regular field entries, so need this test
                {
                    apiIdIndex.Add(fn.ApiReferenceId, fn.Mnemonic);
                }
            }

            // Build the database proper in a temporary file, then move it into place.
            string tempDatabaseFileName = System.IO.Path.GetTempFileName();
            using (FileStream db = File.Open(tempDatabaseFileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // Serialize each field's data levels and remember their offsets in the database.
                foreach (ApiFieldMetadataNormalized fn in fldTbl)
                {
                    // The table carries its own version in the description of this pseudo-field.
                    // The version is recorded in the info file's bbfields entry.
                    if (0 == string.CompareOrdinal(fn.Mnemonic, "XX_TABLE_VERSION"))
                    {
                        version = fn.Description;
                    }

                    // Always update Cateogory/SubCategory names/IDs in Cateogry table in case they are updated or added in this run.
                    if (!categoryIdToStringTable.ContainsKey(fn.CategoryId))
                    {
                        categoryIdToStringTable.Add(fn.CategoryId, fn.CategoryName);
                    }
                    if (!categoryIdToStringTable.ContainsKey(fn.SubCategoryId))
                    {
                        categoryIdToStringTable.Add(fn.SubCategoryId, fn.SubCategoryName);
                    }

                    // Test for dupe mnemonics first - the first entry wins, the rest are recorded as exceptions.
                    if (mnemonicIndex.ContainsKey(fn.Mnemonic))
                    {
                        exList.Add(new FieldExceptionItem("Duplicate mnemonic.", fn.Mnemonic, fn.ApiReferenceId, fn.CategoryName, fn.Description));
                    }
                    else
                    {
                        ApiField.Level1DataElements ad1 = new ApiField.Level1DataElements(fn.Mnemonic, fn.ApiReferenceId, fn.MarketApplicability, fn.FunctionalApplicability, fn.DataType, fn.IsObsolete);
                        ApiField.Level2DataElements ad2 = new ApiField.Level2DataElements(new short[] { fn.CategoryId, fn.SubCategoryId }, fn.Description);

                        string extDesc = null;
                        string[] overrideDesc = null;

                        // Extended table used for full label descriptions on non-obsolete fields.
                        if (!fn.IsObsolete)
                        {
                            extTbl.TryGetValue(fn.ApiReferenceId, out extDesc);
                            int[] ovrIds = null;

                            if (ovrTbl.TryGetValue(fn.ApiReferenceId, out ovrIds) && null != ovrIds && ovrIds.Length > 0)
                            {
                                List<string> myList = new List<string>();
                                // Use the replacement id's mapped to mnemonics.
                                for (int i = 0; i < ovrIds.Length; ++i)
                                {
                                    string ovrStr = null;
                                    // Override ids are resolved through apiIdIndex, which holds
                                    // only current ids at this point. An id with no current field
                                    // is recorded as an exception and dropped, and the remaining
                                    // ids keep their order.
                                    if (apiIdIndex.TryGetValue(ovrIds[i], out ovrStr))
                                    {
                                        myList.Add(ovrStr);
                                    }
                                    else // Shouldn't happen, but can bite us if the table is bad.
                                    {
                                        exList.Add(new FieldExceptionItem("The Override table contains a ReferenceId for a field that does not exist in the bbfields.tbl .", string.Empty, ovrIds[i], string.Empty, string.Empty));
                                    }
                                }

                                if (myList.Count > 0)
                                {
                                    overrideDesc = myList.ToArray();
                                }
                            }
                        }
                        else if (!apiIdIndex.ContainsKey(fn.ApiReferenceId)) // Support primary entry for this ApiReferenceId that does not exist (assume in this case obsolete is first in the file.
                        {
                            apiIdIndex.Add(fn.ApiReferenceId, fn.Mnemonic);
                        }

                        // Usually null for most fields in most environments.
                        ApiField.Level3DataElements ad3 = null;
                        // Level 3 is written only when there is something in it. A field with
                        // neither an extended description nor a resolvable override keeps offset
                        // -1.
                        if (null != extDesc || (null != overrideDesc && overrideDesc.Length > 0))
                        {
                            ad3 = new ApiField.Level3DataElements(extDesc, overrideDesc);
                        }

                        // Don't fill in Obsolete information for obsolete fields.
                        string[] obsMne = null;
                        ApiField.Level4DataElements ad4 = null;

                        // Level 4 lists the obsolete mnemonics that were replaced by this current
                        // field. For example, id 0x1A with obsolete rows OLD_A and OLD_B gives
                        // this field Level4 { OLD_A, OLD_B }.
                        if (!fn.IsObsolete && obsoleteIndex.TryGetValue(fn.ApiReferenceId, out obsMne) && null != obsMne && obsMne.Length > 0)
                        {
                            ad4 = new ApiField.Level4DataElements(obsMne);
                        }

                        // Offsets of each level in the database, -1 for a missing optional level.
                        int[] mapIndices = new int[4];

                        // Offsets are taken before each Serialize call, so each one points at the
                        // start of that level's serialized object. The streaming reader seeks to
                        // these positions.
                        mapIndices[0] = (int)db.Position;
                        bf.Serialize(db, ad1); // Level1

                        mapIndices[1] = (int)db.Position;
                        bf.Serialize(db, ad2); // Level2

                        // optional
                        if (null != ad3)
                        {
                            mapIndices[2] = (int)db.Position;
                            bf.Serialize(db, ad3);
                        }
                        else
                        {
                            mapIndices[2] = -1;
                        }

                        // Optional
                        if (null != ad4)
                        {
                            mapIndices[3] = (int)db.Position;
                            bf.Serialize(db, ad4);
                        }
                        else
                        {
                            mapIndices[3] = -1;
                        }

                        // Store a search-optimized mnenonic->database offset index.
                        mnemonicIndex.Add(ad1.Mnemonic, mapIndices);
                    }
                } // Done filling in DB - we sucked in all of the data from the parsed bbfields.tbl, but we kicked out any inline mnemonic dupes

                // Process any obsolete mnemonics now that we know which one make it into Index1 in the resulting valid (and accurate) database image.
                // If we index obsolete mnemonics before we finish all of the current mnemonics, the obsolete fields may override valid field entries.
                foreach (KeyValuePair<int, string[]> kvp in obsoleteIndex)
                {
                    string currentMne = null;
                    // Obsolete ids with no current owner are skipped and get no alias.
                    if (apiIdIndex.TryGetValue(kvp.Key, out currentMne))
                    {
                        int[] offsets = null;

                        // Impacted entry has something, else the obsolete info ref's nothing at all in the DB.
                        if (mnemonicIndex.TryGetValue(currentMne, out offsets))
                        {
                            foreach (string obsMne in kvp.Value)
                            {
                                // An obsolete mnemonic that is also a current mnemonic is
                                // overwritten here, so the obsolete alias wins for that name.
                                if (!mnemonicIndex.ContainsKey(obsMne))
                                {
                                    mnemonicIndex.Add(obsMne, offsets);
                                }
                                else
                                {
                                    mnemonicIndex[obsMne] = offsets;
                                }
                            }
                        }
                    }
                }
            } // Database is now fully created.

            // Move the completed database into place, else a partially written file could cause a UI client to fail...
            File.Move(tempDatabaseFileName, metadataBinaryFileName);

            // The loader always hands in the exceptions list, empty when there were none.
            if (null != exList)
            {
                // The file is written even when there were no exceptions, since the database checks expect it.
                using (Stream ex = File.Open(databaseExceptionFileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // Native .NET binary serialization
                    bf.Serialize(ex, exList);
                }
            }

            // The category table also goes through a temp file and a move, so a partial file never
            // appears under the real name.
            if (categoryIdToStringTable.Count > 0)
            {
                // Once all build exception data is complete, write the category mapping.
                string tempCategoryTableFile = System.IO.Path.GetTempFileName();
                bool hasMoveCategory = false;
                using (Stream ctyStream = File.Open(tempCategoryTableFile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    bf.Serialize(ctyStream, categoryIdToStringTable);
                    hasMoveCategory = true;
                }

                if (hasMoveCategory)
                {
                    File.Move(tempCategoryTableFile, categoryTableFileName);
                }
            }

            // 2nd stage.  The Index2 structure is an otpimized 'reverse' lookup for the API, which uses the ID for every meta-meta-metadata API call.
            ApiFieldFactoryDatabaseIndices.CreateApiIdIndex(apiIdIndex, mnemonicIndex, bf, apiIdIndex1BinaryFileName, apiIdIndex2BinaryFileName);

            // 3rd stage. Create the Mnemonic index and write it out. Mnemonic is most commonly used
            ApiFieldFactoryDatabaseIndices.CreateMnemonicIndex(mnemonicIndex, bf, mnemonicIndex1FileName, mnemonicIndex2FileName);

            // LAST, we write the metadata info file, since everything is now registered.
            MetadataInfo[] mdi = new MetadataInfo[3];
            mdi[0] = new MetadataInfo(GetBbfieldsTableFileName(rootBbfieldsFolder, encoding), version);
            mdi[1] = new MetadataInfo(GetBbfieldsOverridesFileName(rootBbfieldsFolder, encoding));
            mdi[2] = new MetadataInfo(GetBbfieldsExtendedDescriptionFileName(rootBbfieldsFolder, encoding));

            // Preserve the file information about the underlying bbfields.tbl for this database version/encoding.
            // We assume that the exceptions file is thus also valid for this info.
            using (Stream md = File.Open(GetMetadataInfoFileName(rootMetadataDatabaseFolder, encoding), FileMode.Create, FileAccess.Write, FileShare.None))
            {
                bf.Serialize(md, mdi);
            }

            // Clean up the indices.
            mnemonicIndex.Clear();
            apiIdIndex.Clear();
            obsoleteIndex.Clear();
            categoryIdToStringTable.Clear();
            bf = null;

            return;
        }

        // This might be called against live processes, so we must do a delete/close only.  We don't know the state
        // of the running processes, so we can't replay.  This does, however, force a complete cache rebuild at runtime
        // which is really more like what we want to test for to ensure that it itself really completes.

        // THIS IS VERY BAD AND CRITICAL - YOU CANNOT, CANNOT, CANNOT REMOVE THE FILES THAT ARE MAPPED BY ANY RUNNING PROCESS
        // INSIDE OF THIS METHOD!!!  ONLY SOMETHING THAT IS CALLED AT SHUTDOWN (SUCH AS SHUTDOWN ITSELF) OR CALLED ONLY BY A DYING PROCESS (I.E.
        // CHECKING APPLICATION DOMAIN FOR FINALIZED OR SHUTTING DOWN ASSEMBLIES) SHALL EVER INVOKE THIS
        private static void DeleteDatabaseFiles(string folder, System.Text.Encoding encoding)
        {
            string[] deleteFiles = new string[]{GetMetadataInfoFileName(folder, encoding),
                                                    GetCategoryTableFileName(folder, encoding),
                                                    GetDatabaseExceptionsFileName(folder, encoding),
                                                    GetDatabaseFileName(folder, encoding),
                                                    GetMnemonicIndex1FileName(folder, encoding),
                                                    GetMnemonicIndex2FileName(folder, encoding),
                                                    GetApiIdIndex1FileName(folder, encoding),
                                                    GetApiIdIndex2FileName(folder, encoding)
                                                };


            foreach (string f in deleteFiles)
            {
                try
                {
                    // This method can be called on a restart, or manually, by a user. We assume that this is OK, but only
                    // if no other processes are running. This test should have been performed elsewhere before calling this method.
                    if (File.Exists(f))
                    {
                        File.Delete(f);
                    }
                }
                catch (System.Exception ex)
                {
                    MetadataUtils.LogMessage(TraceLevel.Warning, ex, "Exception thrown while attempting to delete metadata database file:{0}", f);
                    // NOP - we don't have a good choice here.
                }
            }
        }

        // Tests that all of the database files exist and can be read.
        // The caller assumes that there is a lock of some sort here,
        // either on the database specific mutex or in another process.
        private static bool IsMetadataDatabaseAccessible(string rootMetadataFolder, System.Text.Encoding encoding)
        {
            bool result = false;

            // Test for database file existence only! We know that it's on write path for our current path, so we don't need
            // to recheck unless we are considering updating something... If someone is holding the lock on a next cache file
            // that we already have, that's the same as it being the current cache anyway.
            string[] checkFiles = new string[]{GetMetadataInfoFileName(rootMetadataFolder, encoding),
                                                   GetCategoryTableFileName(rootMetadataFolder, encoding),
                                                   GetDatabaseExceptionsFileName(rootMetadataFolder, encoding),
                                                   GetDatabaseFileName(rootMetadataFolder, encoding),
                                                   GetMnemonicIndex1FileName(rootMetadataFolder, encoding),
                                                   GetMnemonicIndex2FileName(rootMetadataFolder, encoding),
                                                   GetApiIdIndex1FileName(rootMetadataFolder, encoding),
                                                   GetApiIdIndex2FileName(rootMetadataFolder, encoding)
                                                };

            result = true;
            foreach (string f in checkFiles)
            {
                if (!File.Exists(f))
                {
                    MetadataUtils.LogMessage(TraceLevel.Warning, "Metadata database file: {0} does not exist. The database must be rebuilt.", f);
                    result = false;
                    // NOP - exception thrown by caller if database bad
                    break;
                }
                else
                {
                    // See if we can really get at them.
                    Stream s = null;
                    try
                    {
                        // Open for read to test if we can get at the file. Don't block here, since this method can be called for each instance
                        // we create the metadata service, though we only rebuild on the first success.
                        s = File.Open(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        s.ReadByte();
                        s.Close();
                    }
                    catch (System.Exception ex)
                    {
                        result = false;
                        MetadataUtils.LogMessage(TraceLevel.Warning, ex, "Metadata database file:{0} is not accessible, reason:{1}. The database must be rebuilt.", f, ex.Message);
                        break;
                    }
                    finally
                    {
                        if (null != s)
                        {
                            s.Dispose();
                        }
                    }
                }
            } // For accessiblity check only.
            return result;
        }

        // Returns true if the database needs to be built.  Else no.
        private static bool DoesLocalDatabaseNeedToBeRebuilt(string rootBbfieldsFolder, string rootMetadataDatabaseFolder, System.Text.Encoding _encoding)
        {
            // Is it up to date?
            if (!IsMetadataDatabaseAccessible(rootMetadataDatabaseFolder, _encoding))
            {
                return true;
            }

            // Are the bbfields.tbl file(s) newer or different in any way to the current one as above?
            if (!IsMetadataDatabaseCurrent(rootBbfieldsFolder, rootMetadataDatabaseFolder, _encoding))
            {
                return true;
            }

            return false;
        }

        // Checks in the meta-database (encoding specific) inf file against bbfields.tbl, the overrides file and the extended descriptions file.
        private static bool IsMetadataInfoCurrent(string rootBbfieldsFolder, string rootMetadataFolder, System.Text.Encoding textEncoding)
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new MetadataDeserializationBinder();

            MetadataInfo[] mdiArray = null;

            try
            {
                using (Stream md = File.Open(GetMetadataInfoFileName(rootMetadataFolder, textEncoding), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    mdiArray = bf.Deserialize(md) as MetadataInfo[];

                    if (null == mdiArray)
                    {
                        return false;
                    }

                    // Check the fields table.
                    string bbfieldsFileName = GetBbfieldsTableFileName(rootBbfieldsFolder, textEncoding);
                    MetadataInfo bbFieldsFileInfo = new MetadataInfo(bbfieldsFileName);
                    if (bbFieldsFileInfo.IsDifferent(mdiArray[0]))
                    {
                        MetadataUtils.LogMessage("{0} has changed, CurrentFileInfo:{1}, Indexed FileInfo:{2}", bbfieldsFileName, bbFieldsFileInfo, mdiArray[0]);
                        return false;
                    }

                    // Check the overrides file.
                    string overrideFileName = GetBbfieldsOverridesFileName(rootBbfieldsFolder, textEncoding);
                    bbFieldsFileInfo = new MetadataInfo(overrideFileName);
                    if (bbFieldsFileInfo.IsDifferent(mdiArray[1]))
                    {
                        MetadataUtils.LogMessage("{0} has changed, CurrentFileInfo:{1}, Indexed FileInfo:{2}", overrideFileName, bbFieldsFileInfo, mdiArray[1]);
                        return false;
                    }

                    // Check the extended descriptions file.
                    string extendedFileName = GetBbfieldsExtendedDescriptionFileName(rootBbfieldsFolder, textEncoding);
                    bbFieldsFileInfo = new MetadataInfo(extendedFileName);
                    if (bbFieldsFileInfo.IsDifferent(mdiArray[2]))
                    {
                        MetadataUtils.LogMessage("{0} has changed, CurrentFileInfo:{1}, Indexed FileInfo:{2}", extendedFileName, bbFieldsFileInfo, mdiArray[2]);
                        return false;
                    }

                    // Everything lines up - it was all the same when we created the database.
                    return true;
                }
            }
            catch (System.Exception)
            {
                // NOP - didn't exist or is just invalid
            }
            return false;
        }

        // Is the local .dbm database up to date with the bbfields tables?
        private static bool IsMetadataDatabaseCurrent(string rootBbfieldsFolder, string rootMetadataFolder, System.Text.Encoding textEncoding)
        {
            // Is the bbfields.tbl newer than any of the database files (or does one or more of them not exist?)
            string currentBbfields = GetBbfieldsTableFileName(rootBbfieldsFolder, textEncoding);

            // If it's not there, we can't do anything, so return false.  Caller must check file system.
            if (!File.Exists(currentBbfields))
            {
                return false;
            }

            // Allow for admin file missing or not newwer -> rebuild
            string[] filesThatMustBeNewer = new string[]{GetCategoryTableFileName(rootMetadataFolder, textEncoding),
                                                             GetDatabaseExceptionsFileName(rootMetadataFolder, textEncoding),
                                                             GetDatabaseFileName(rootMetadataFolder, textEncoding),
                                                             GetMnemonicIndex1FileName(rootMetadataFolder, textEncoding),
                                                             GetMnemonicIndex2FileName(rootMetadataFolder, textEncoding),
                                                             GetApiIdIndex1FileName(rootMetadataFolder, textEncoding),
                                                             GetApiIdIndex2FileName(rootMetadataFolder, textEncoding)
                                                        };

            foreach (string f in filesThatMustBeNewer)
            {
                if (!File.Exists(f))
                {
                    return false;
                }

                // Accessibility and file info checks happen on first read. This just compares time stamps.
                if (File.GetLastWriteTime(f) < File.GetLastWriteTime(currentBbfields))
                {
                    return false;
                }
            }

            if (!IsMetadataInfoCurrent(rootBbfieldsFolder, rootMetadataFolder, textEncoding))
            {
                return false;
            }

            // If we made it here, we haven't had to do anything that's resource intensive in terms
            // of I/O - the database is up to date.
            return true;
        }

        // Checks that the bbfields table, overrides and extended descriptions files exist and can be read.
        private static bool IsBbfieldsAccessible(string rootBbfieldsFolder, System.Text.Encoding encoding)
        {
            bool result = false;

            string[] bbfieldsTableFileset = new string[]{GetBbfieldsTableFileName(rootBbfieldsFolder, encoding),
                                                            GetBbfieldsOverridesFileName(rootBbfieldsFolder, encoding),
                                                            GetBbfieldsExtendedDescriptionFileName(rootBbfieldsFolder, encoding)
                                                            };

            result = true;
            foreach (string f in bbfieldsTableFileset)
            {
                if (!File.Exists(f))
                {
                    MetadataUtils.LogMessage(TraceLevel.Error, "BBFields file:{0} does not exist. The metadata database cannot be built.", f);
                    result = false;
                }
                else
                {
                    // See if we can really get at them.
                    StreamReader sr = null;
                    try
                    {
                        sr = new StreamReader(f, encoding);
                        sr.ReadLine();
                        sr.Close();
                    }
                    catch (System.Exception ex)
                    {
                        MetadataUtils.LogMessage(TraceLevel.Error, ex, "BBFields file:{0} cannot be accessed, reason:{1}. The metadata database cannot be built.", f, ex.Message);
                        result = false;
                    }
                    finally
                    {
                        if (null != sr)
                        {
                            sr.Dispose();
                        }
                    }
                }
            } // For accessiblity check only.
            return result;
        }
        #endregion
    }

    #endregion
}
