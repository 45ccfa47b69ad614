using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;
using System.Threading;

// These are documented via calls from BbcommApiFieldFactory
#pragma warning disable 1591

namespace Talrotro.Api.Metadata
{
    /// <summary>
    /// Establishes the Mnemonic-to-OffsetArray and ApiId-to-OffsetArray dictionaries 
    /// </summary>
    internal sealed class ApiFieldFactoryDatabaseIndices : IDisposable
    {
        /// <summary>
        /// Both index kinds split their entries into this many buckets, and each index2 file holds
        /// one seek offset per bucket, so builders and readers must agree on this value.
        /// </summary>
        public const int NumberOfIndexSlots = 128;

        // Disposalbe pattern
        private int _isDisposed;

        private readonly int[] _mnemonicIndexFileOffsets;	// Index into mnemonic seek-table
        private readonly FileStream _mnemonicIndexStream;	// Open file to the mnemonic indexer
        private readonly object _mnemonicIndexStreamLock = new object();
        private readonly int _mnemonicCount;
        private readonly BinaryFormatter _formatter;		// Used for serializing/deserializing

        /// <summary>
        /// Entries in a bucket are sorted and found by binary search on Mnemonic alone; Offsets is
        /// null in search probes.
        /// </summary>
        [Serializable]
        private sealed class ApiFieldFactoryMnemonicIndexItem : IComparable<ApiFieldFactoryMnemonicIndexItem>, IComparable
        {
            public readonly string Mnemonic;
            public readonly int[] Offsets;
            public ApiFieldFactoryMnemonicIndexItem(string mnemonic, int[] offsets)
            {
                if(mnemonic == null)
                {
                    // A null mnemonic would break CompareTo and GetHashCode, which dereference it
                    // without checks.
                    throw new MemberAccessException("Invalid NULL argument passed to ApiFieldFactoryMnemonicIndexItem");
                }

                Mnemonic = mnemonic;
                Offsets = offsets;
            }

            public override bool Equals(object obj)
            {
                ApiFieldFactoryMnemonicIndexItem that = obj as ApiFieldFactoryMnemonicIndexItem;
                if(that == null)
                {
                    return false;
                }
                return String.Equals(this.Mnemonic, that.Mnemonic, StringComparison.Ordinal);
            }

            public override int GetHashCode()
            {
                return this.Mnemonic.GetHashCode();
            }

            public override string ToString()
            {
                return this.Mnemonic.ToString();
            }

            public int CompareTo(ApiFieldFactoryMnemonicIndexItem rhs)
            {
                // Uses the culture-sensitive string CompareTo, while Equals is ordinal; Sort at
                // build time and BinarySearch at lookup must use this same ordering.
                return this.Mnemonic.CompareTo(rhs.Mnemonic);
            }

            public int CompareTo(Object obj)
            {
                ApiFieldFactoryMnemonicIndexItem that = obj as ApiFieldFactoryMnemonicIndexItem;
                if (that == null)
                {
                    // Anything that is not an index item sorts before this item.
                    return -1;
                }

                return this.CompareTo(that);
            }
        }

        /// <summary>
        /// Last bucket loaded from the mnemonic index file, kept as a cache; reads and writes of
        /// this field happen outside the stream lock.
        /// </summary>
        private List<ApiFieldFactoryMnemonicIndexItem> _currentMnemonicIndexItem;	// Current bucket instance for seek-time to mnemonic -> fielddata database


        private readonly int[] _apiIdIndexFileOffsets;				// Index into apiId seek-table
        private readonly FileStream _apiIdIndexStream;				// Open file to the apiId indexer
        private readonly object _apiIdIndexStreamLock = new object();

        /// <summary>
        /// Entries in a bucket are sorted by Id and found by binary search on Id alone.
        /// </summary>
        [Serializable]
        private sealed class ApiFieldFactoryApiIdIndexItem : IComparable<ApiFieldFactoryApiIdIndexItem>, IComparable
        {
            public readonly int Id;
            public readonly int[] Offsets;

            public ApiFieldFactoryApiIdIndexItem(int id, int[] offsets)
            {
                Id = id;
                Offsets = offsets;
            }

            // With respect to BinarySearch we only need the Ids to match. Offsets will be returned from this match.
            public override bool Equals(object obj)
            {
                ApiFieldFactoryApiIdIndexItem that = obj as ApiFieldFactoryApiIdIndexItem;
                if (that == null)
                {
                    return false;
                }
                return this.Id == that.Id;
            }

            public override int GetHashCode()
            {
                return this.Id.GetHashCode();
            }

            public override string ToString()
            {
                return Id.ToString();
            }

            public int CompareTo(ApiFieldFactoryApiIdIndexItem rhs)
            {
                if (this.Id < rhs.Id)
                {
                    return -1;
                }
                else if (this.Id > rhs.Id)
                {
                    return +1;
                }

                return 0;
            }

            public int CompareTo(Object obj)
            {
                ApiFieldFactoryApiIdIndexItem that = obj as ApiFieldFactoryApiIdIndexItem;
                if (that == null)
                {
                    return -1;
                }
                return this.CompareTo(that);
            }
        }

        private List<ApiFieldFactoryApiIdIndexItem> _currentApiIdIndexItem;	// Current bucket instance for seek-time to apiId -> fielddata database

        /// <summary>
        /// Primary Constructor
        /// </summary>
        public ApiFieldFactoryDatabaseIndices(string mnemonicIndex1FileName, string mnemonicIndex2FileName, string apiIdIndex1FileName, string apiIdIndex2FileName)
        {
            // Never assigned again, so MnemonicCount always reports 0.
            _mnemonicCount = 0;											// Unknown at this time; just used for stats

            _formatter = new BinaryFormatter();
            _formatter.Binder = new MetadataDeserializationBinder();

            // Mnemonic Indexes (See: ApiFieldFactoryDatabaseIndices.CreateMnemonicIndex for more details operational info)

            // Create Database Reader File Handle (important: Stream will be Disposed by This Class)
            try
            {
                // Kept open for the life of the object and closed in Dispose; index2 files are
                // read once and closed straight away.
                _mnemonicIndexStream = File.Open(mnemonicIndex1FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception ex)
            {
                throw new MetadataException(ex, "Failed to open field metadata mnemonic index file, filename:{0}. Reason:{1}", mnemonicIndex1FileName, ex.Message);
            }

            // Open Persisted Database Index File
            try
            {
                using (Stream diskstream = File.Open(mnemonicIndex2FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // "as" gives null instead of throwing if the file holds something other than
                    // an int array; a lookup would then fail when indexing it.
                    _mnemonicIndexFileOffsets = _formatter.Deserialize(diskstream) as int[];
                }
            }
            catch (Exception ex)
            {
                throw new MetadataException(ex, "Failed to load field metadata mnemonic secondary index, filename: {0}. Reason: {1}", mnemonicIndex2FileName, ex.Message);
            }

            // ApiId / RefreshId Indexes
            try
            {
                _apiIdIndexStream = File.Open(apiIdIndex1FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception ex)
            {
                throw new MetadataException(ex, "Failed to open field metadata mnemonic index file, filename:{0}. Reason:{1}", apiIdIndex1FileName, ex.Message);
            }

            //Open Persisted Database Index File
            try
            {
                using (Stream diskstream = File.Open(apiIdIndex2FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    _apiIdIndexFileOffsets = _formatter.Deserialize(diskstream) as int[];
                }
            }
            catch (Exception ex)
            {
                throw new MetadataException(ex, "Failed to load field metadata mnemonic secondary index, filename: {0}. Reason: {1}", apiIdIndex2FileName, ex.Message);
            }
        }

        public int MnemonicCount
        {
            get
            {
                return _mnemonicCount;
            }
        }

        public int[] GetDatabaseFileOffsets(string mnmeonic)
        {
            // Null or empty mnemonics return null without touching the index files.
            if(mnmeonic == null || mnmeonic.Length == 0)
            {
                return null;
            }

            Int32[] offsetsReturn = null;

            // Speed-up: If the bucket contains the item then simply return the dictionary offsets
            if (_currentMnemonicIndexItem != null)
            {
                // A hit in the cached bucket avoids disk access; a miss just means the mnemonic
                // may sit in another bucket, so the slot lookup still runs.
                int index = _currentMnemonicIndexItem.BinarySearch(new ApiFieldFactoryMnemonicIndexItem(mnmeonic, null));
                if (index >= 0)
                {
                    return _currentMnemonicIndexItem[index].Offsets;
                }
            }

            // Must match the slot calculation used by CreateMnemonicIndex, otherwise lookups seek
            // into the wrong bucket.
            int slotIndex = CalculateMnemonicSlot(mnmeonic);

            // Offset into Index File Seek-Points (Seek and set _currentbucket instance)
            int seekOffset = _mnemonicIndexFileOffsets[slotIndex];
            List<ApiFieldFactoryMnemonicIndexItem> loadedBucket = null;
            lock (_mnemonicIndexStreamLock)
            {
                try
                {
                    _mnemonicIndexStream.Seek(seekOffset, SeekOrigin.Begin);
                    // Replaces the cached bucket, so lookups that alternate between buckets reload
                    // one each time.
                    loadedBucket = _formatter.Deserialize(_mnemonicIndexStream) as List<ApiFieldFactoryMnemonicIndexItem>;
                    _currentMnemonicIndexItem = loadedBucket;
                }
                catch (ArgumentException ex)
                {
                    MetadataException exceptionToThrow = new MetadataException(ex, "Invalid Seek offset to mnemonic index. argument:{0}. Reason:{1}", seekOffset, ex.Message);
                    MetadataUtils.LogMessage(TraceLevel.Error, exceptionToThrow.ToString());
                    throw exceptionToThrow;
                }
            }
            
            if(loadedBucket != null)
            {
                // Look for mnemonic within the bucket
                int index = loadedBucket.BinarySearch(new ApiFieldFactoryMnemonicIndexItem(mnmeonic, null));
                if (index >= 0)
                {
                    offsetsReturn = loadedBucket[index].Offsets;
                }
            }

            return offsetsReturn;
        }

        /// <summary>
        /// A negative apiId gives a negative slot from %, so the array access below throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int[] GetDatabaseFileOffsets(int apiId)
        {
            Int32[] offsetsReturn = null;

            // Speed-up: If the bucket contains the item, simply return the dictionary offsets
            if (_currentApiIdIndexItem != null)
            {
                int index = _currentApiIdIndexItem.BinarySearch(new ApiFieldFactoryApiIdIndexItem(apiId, null));
                if (index >= 0)
                {
                    return _currentApiIdIndexItem[index].Offsets;
                }
            }

            // Must match the slot used by CreateApiIdIndex.
            int slotIndex = CalculateApiIdSlot(apiId);

            //Offset into Index File Seek-Points (Seek and set _currentbucket instance)
            int seekOffset = _apiIdIndexFileOffsets[slotIndex];
            List<ApiFieldFactoryApiIdIndexItem> loadedBucket = null;
            lock (_apiIdIndexStreamLock)
            {
                try
                {
                    _apiIdIndexStream.Seek(seekOffset, System.IO.SeekOrigin.Begin);
                    loadedBucket = _formatter.Deserialize(_apiIdIndexStream) as List<ApiFieldFactoryApiIdIndexItem>;
                    _currentApiIdIndexItem = loadedBucket;
                }
                catch (ArgumentException ex)
                {
                    MetadataException exceptionToThrow = new MetadataException(ex, "Invalid Seek offset to ApiId index. argument:{0}. Reason:{1}", seekOffset, ex.Message);
                    MetadataUtils.LogMessage(TraceLevel.Error, exceptionToThrow.ToString());
                    throw exceptionToThrow;
                }
            }

            if(loadedBucket != null)
            {
                // Look for apiId within the bucket
                int index = loadedBucket.BinarySearch(new ApiFieldFactoryApiIdIndexItem(apiId, null));
                if (index >= 0)
                {
                    offsetsReturn = loadedBucket[index].Offsets;
                }
            }

            return offsetsReturn;
        }

        /// <summary>
        /// Disposes all persisted indices
        /// </summary>
        public void Dispose()
        {
            // Runs once only; each stream is closed under its own lock so a lookup already in
            // progress finishes its seek and read first.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 0)
            {
                lock (_mnemonicIndexStreamLock)
                {
                    if (_mnemonicIndexStream != null)
                    {
                        _mnemonicIndexStream.Dispose();
                    }
                    if (_currentMnemonicIndexItem != null)
                    {
                        _currentMnemonicIndexItem.Clear();
                    }
                }

                lock (_apiIdIndexStreamLock)
                {
                    if (_apiIdIndexStream != null)
                    {
                        _apiIdIndexStream.Dispose();
                    }
                    if (_currentApiIdIndexItem != null)
                    {
                        _currentApiIdIndexItem.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Figures out proper bucket for the given mnemonic
        /// </summary>
        /// <param name="source">The input mnemonic to the caller/analyzer</param>
        /// <returns>The bucket (beginning zero index)</returns>
        public static int CalculateMnemonicSlot(string source)
        {
            int slotIndex = 0;

            // Null or empty input lands in bucket 0.
            if (source != null && source.Length != 0)
            {
                // Summates the value of each character which represents a integer value of the character ascii representation used as the seed to the bucketing indexing algorithm.
                foreach (char c in source.ToCharArray())
                {
                    // Adds UTF-16 code unit values; for example "AB" gives 65 + 66 = 131 and 131 %
                    // 128 = 3. Anagrams always share a bucket.
                    slotIndex += c;
                }

                slotIndex = slotIndex % NumberOfIndexSlots;
            }

            return slotIndex;
        }

        public static int CalculateApiIdSlot(int ApiId)
        {
            // For example 300 % 128 = 44. C# % keeps the sign of the dividend, so negative ids
            // give negative slots.
            return ApiId % NumberOfIndexSlots;
        }

        /// <summary>
        /// Generates to disk one of the index (mnemonic) file. By default all of the files will reside in the cache folder.
        /// </summary>
        /// <param name="mnemonicIndexDict">The build source dictionary of Mnemonic to file offset keys</param>
        /// <param name="formatter">The serializer used to write the index files</param>
        /// <param name="mnemonicIndex1FileName">The destination disk target of the bucket lists</param>
        /// <param name="mnemonicIndex2FileName">The destination disk target of the bucket seek points</param>
        static public void CreateMnemonicIndex(Dictionary<string, int[]> mnemonicIndexDict, BinaryFormatter formatter, string mnemonicIndex1FileName, string mnemonicIndex2FileName)
        {
            // Build all of the bucket lists
            List<ApiFieldFactoryMnemonicIndexItem>[] bucketLists = new List<ApiFieldFactoryMnemonicIndexItem>[NumberOfIndexSlots];
            for (int i = 0; i < bucketLists.Length; ++i)
            {
                bucketLists[i] = new List<ApiFieldFactoryMnemonicIndexItem>();
            }

            // Remap builder dictionary to the bucket source structure. This bucket model structure will allow faster data retrieval seek and parse from disk which contains the mnmeonic metadata offsets.
            foreach (KeyValuePair<string, Int32[]> keyValuePair in mnemonicIndexDict)
            {
                // A null key would make the slot calculation return 0, but a Dictionary key can
                // never be null, so the check below always passes.
                int slotIndex = ApiFieldFactoryDatabaseIndices.CalculateMnemonicSlot(keyValuePair.Key);
                if (keyValuePair.Key != null)
                {
                    bucketLists[slotIndex].Add(new ApiFieldFactoryMnemonicIndexItem(keyValuePair.Key, keyValuePair.Value));
                }
            }

            int[] lookupSeekLoc = new int[bucketLists.Length];
            int index = 0;

            // Write all of the metadata indexes (bucket lists) to disk with locations for faster seek times. After that, write the seek points (index 
            // for each bucket) into the 2nd indexing file.
            string tempOutputFileName = Path.GetTempFileName();
            using (FileStream diskstream = File.Open(tempOutputFileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // The first object written is the bucket count, so no bucket starts at position 0
                // and index2 gives each bucket's start past this header.
                formatter.Serialize(diskstream, bucketLists.Length);					// Header length of # of buckets
                foreach (List<ApiFieldFactoryMnemonicIndexItem> bucket in bucketLists)
                {
                    // Sorting must use the same comparer that BinarySearch uses at lookup time.
                    bucket.Sort();									// Not only the buckets are sorted, but each bucket is sorted by alphabetical order for faster lookups
                    // The (int) cast limits bucket start positions to int range, since index2
                    // stores them as int.
                    lookupSeekLoc[index++] = (int)diskstream.Position;					// Store the beginning locations of serialized data
                    formatter.Serialize(diskstream, bucket);
                }
            }
            // Written to a temp file first so a partial write never appears under the target name.
            // File.Move throws if the target already exists.
            File.Move(tempOutputFileName, mnemonicIndex1FileName);

            // Serialize the bucket-to-file-offsets as a secondary index file to form a 2nd level lookup key.
            tempOutputFileName = Path.GetTempFileName();
            using (FileStream diskstream = File.Open(tempOutputFileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                formatter.Serialize(diskstream, lookupSeekLoc);
            }
            // Index2 is moved after index1, so a failure between the two moves leaves index1
            // without a matching seek table.
            File.Move(tempOutputFileName, mnemonicIndex2FileName);
        }

        public static void CreateApiIdIndex(Dictionary<int, string> apiIdIndexDict, Dictionary<string, int[]> mnemonicIndexDict, BinaryFormatter formatter, string apiIdIndex1FileName, string apiIdIndex2FileName)
        {
            // Build all of the bucket lists
            List<ApiFieldFactoryApiIdIndexItem>[] bucketLists = new List<ApiFieldFactoryApiIdIndexItem>[NumberOfIndexSlots];
            for (int i = 0; i < bucketLists.Length; ++i)
            {
                bucketLists[i] = new List<ApiFieldFactoryApiIdIndexItem>();
            }

            // Remap builder dictionary to the bucket source structure. This bucket model structure will allow faster data retrieval seek and parse from disk which contains the mnmeonic metadata offsets.
            foreach (KeyValuePair<int, string> keyValuePair in apiIdIndexDict)
            {
                // Every apiId's mnemonic must be a key in mnemonicIndexDict or this throws
                // KeyNotFoundException; entries whose offsets are null are skipped.
                int[] offsets = mnemonicIndexDict[keyValuePair.Value];

                if (offsets != null)
                {
                    // Apiid entries reuse the mnemonic's offset array, so a lookup by id and by
                    // name reach the same segments.
                    bucketLists[CalculateApiIdSlot(keyValuePair.Key)].Add(new ApiFieldFactoryApiIdIndexItem(keyValuePair.Key, offsets));
                }
            }

            int[] lookupSeekLoc = new int[bucketLists.Length];
            int index = 0;

            //
            // Write all of the metadata indexes (bucket lists) to disk with locations for faster seek times. After that, write the seek points (index 
            // for each bucket) into the 2nd indexing file.
            //
            string tempOutputFileName = Path.GetTempFileName();
            using (FileStream diskstream = File.Open(tempOutputFileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                formatter.Serialize(diskstream, bucketLists.Length);					// Header length of # of buckets
                foreach (List<ApiFieldFactoryApiIdIndexItem> bucket in bucketLists)
                {
                    bucket.Sort();									// Each bucket is sorted by id for faster lookups
                    // Position after the header or after the previous bucket, taken before this
                    // bucket is serialized.
                    lookupSeekLoc[index++] = (int)diskstream.Position;					// Store the beginning locations of serialized data
                    formatter.Serialize(diskstream, bucket);
                }
            }
            File.Move(tempOutputFileName, apiIdIndex1FileName);

            // Serialize the bucket-to-file-offsets as a secondary index file to form a 2nd level lookup key.
            tempOutputFileName = Path.GetTempFileName();
            using (FileStream diskstream = File.Open(tempOutputFileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                formatter.Serialize(diskstream, lookupSeekLoc);
            }
            File.Move(tempOutputFileName, apiIdIndex2FileName);
        }
    }
}

#pragma warning restore 1591
