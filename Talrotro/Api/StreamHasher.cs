/*
 * Computes a hash over a stream, either over the whole stream or incrementally. BeginHash resets
 * the algorithm, HashRange feeds byte ranges without finishing, and EndHash finalizes, optionally
 * with a last range. One reusable buffer carries data from the stream into the hash. Constructors
 * note whether they created the stream or algorithm themselves, and Dispose releases only those.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace Talrotro.Api
{
    internal class StreamHasher : IDisposable
    {
        Stream _stream;
        byte[] _buffer;
        /// <summary>
        /// Set only by constructors that open the file or create the algorithm by name.
        /// Caller-supplied objects are left untouched by Dispose.
        /// </summary>
        bool _ownStream, _ownHash;
        HashAlgorithm _hasher;

        public StreamHasher(string filename, string hashAlg, int bufferSize)
            : this(new FileStream(filename, FileMode.Open, FileAccess.Read), HashAlgorithm.Create(hashAlg), bufferSize)
        {
            _ownStream = true;
            _ownHash = true;
        }

        public StreamHasher(string filename, HashAlgorithm hashAlg, int bufferSize)
            : this(new FileStream(filename, FileMode.Open, FileAccess.Read), hashAlg, bufferSize)
        {
            _ownStream = true;
        }

        public StreamHasher(Stream stream, string hashAlg, int bufferSize)
            : this(stream, HashAlgorithm.Create(hashAlg), bufferSize)
        {
            _ownHash = true;
        }

        public StreamHasher(Stream stream, HashAlgorithm hashAlg, int bufferSize)
        {
            _stream = stream;
            _hasher = hashAlg;

            // The buffer is at least 128 bytes, so a requested size of 64 still gets 128.
            _buffer = new byte[bufferSize < 128 ? 128 : bufferSize];
        }

        public Stream Stream
        {
            get { return _stream; }
        }

        public int Length
        {
            get { return (int)_stream.Length; }
        }

        public byte[] HashAll()
        {
            BeginHash();

            // Rewinds to the start, so any earlier position is ignored.
            _stream.Position = 0;

            int n = 0;
            int bytesRead = _stream.Read(_buffer, 0, _buffer.Length);

            // if file is smaller than the buffer, just compute the hash and return
            if (bytesRead == _stream.Length)
                return _hasher.ComputeHash(_buffer, 0, bytesRead);

            // Bytes read are summed, and the block that brings the total to the stream length is
            // passed as the final block. For a 300-byte stream with a 128-byte buffer, reads are
            // 128, 128 and 44, and the 44 finalizes.
            while (bytesRead > 0)
            {
                n += bytesRead;
                if (n >= _stream.Length)
                {
                    _hasher.TransformFinalBlock(_buffer, 0, bytesRead);
                    break;
                }

                _hasher.TransformBlock(_buffer, 0, bytesRead, _buffer, 0);
                bytesRead = _stream.Read(_buffer, 0, _buffer.Length);
            }

            return _hasher.Hash;
        }

        public void BeginHash()
        {
            _hasher.Initialize();
        }

        /// <summary>
        /// Adds up to count bytes from offset to the running hash without finalizing. It must be
        /// preceded by BeginHash. It stops early if the stream ends.
        /// </summary>
        public void HashRange(int offset, int count)
        {
            _stream.Position = offset;

            int n = 0;
            // Each read is capped by what remains of count, so bytes past the range are never
            // hashed.
            int bytesRead = _stream.Read(_buffer, 0, Math.Min(count, _buffer.Length));

            while (n < count)
            {
                if (bytesRead <= 0)
                    break;
                n += bytesRead;
                _hasher.TransformBlock(_buffer, 0, bytesRead, _buffer, 0);
                bytesRead = _stream.Read(_buffer, 0, Math.Min(count - n, _buffer.Length));
            }
        }

        public byte[] EndHash()
        {
            // A zero-length final block completes the hash over everything already fed.
            _hasher.TransformFinalBlock(_buffer, 0, 0);
            return _hasher.Hash;
        }

        /// <summary>
        /// Works like HashRange, but the last block of the range is passed to TransformFinalBlock,
        /// so the hash is returned in one call.
        /// </summary>
        public byte[] EndHash(int offset, int count)
        {
            _stream.Position = offset;

            int n = 0;
            int bytesRead = _stream.Read(_buffer, 0, Math.Min(count, _buffer.Length));

            while (n < count)
            {
                n += bytesRead;

                // if this was the last block, then just return the computed hash
                if (n >= count || bytesRead <= 0)
                {
                    _hasher.TransformFinalBlock(_buffer, 0, bytesRead);
                    break;
                }

                _hasher.TransformBlock(_buffer, 0, bytesRead, _buffer, 0);
                bytesRead = _stream.Read(_buffer, 0, Math.Min(count - n, _buffer.Length));

            }

            return _hasher.Hash;
        }

        public void Dispose()
        {
            // Fields are nulled after release, so the instance is not reusable.
            if( _ownStream && _stream != null )
                _stream.Close();
            _stream = null;
            if( _ownHash && _hasher != null )
                _hasher.Clear();
            _hasher = null;
            _buffer = null;
        }
    }
}
