using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Talrotro.Api.Metadata
{
    /// <summary>
    /// Represents factory that returns IField interfaces.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface")]
    public interface IFieldFactory
    {
        /// <summary>
        /// Returns fields available in the cache by it's mnemonic and ID.
        /// Use 0 as apiReferenceId if this is a preview only mnemonic(you may also pass the real one)!
        /// Use valid apiReferenceId and invalid mnemonic string if using a deprecated mnemonic, it
        /// will be automatically upgraded.
        /// </summary>
        /// <param name="mnemonic">Mnemonic.</param>
        /// <returns>Field.</returns>
        IField this[string mnemonic] { get; }

        /// <summary>
        /// Method performs exactly the same as suround operator.
        /// </summary>
        /// <param name="mnemonic">Mnemonic.</param>
        /// <returns>Field.</returns>
        IField GetField(String mnemonic);

        /// <summary>
        /// Return field using apiReferenceId, if apiReferenceId is invalid then it throws
        /// an exception.
        /// </summary>
        /// <param name="apiReferenceId">ApiReferenceId.</param>
        /// <returns>Field.</returns>
        IField this[int apiReferenceId] { get; }

        /// <summary>
        /// Method return active field by apiReferenceId.
        /// </summary>
        /// <param name="apiReferenceId">ApiReferenceId.</param>
        /// <returns>Field.</returns>
        IField GetActiveField(int apiReferenceId);

        /// <summary>
        /// Encoding used to handle unicode characters.
        /// </summary>
        Encoding TextEncoding { get; }

        /// <summary>
        /// This method provides the ability to preload the field info for a group of mnemonics.
        /// </summary>
        /// <param name="mnemonics">Mnemonics to load.</param>
        void PreloadFields(string[] mnemonics);

        /// <summary>
        /// This method provides the ability to preload the Active fields for a given array of
        /// apiReferenceIds.
        /// </summary>
        /// <param name="apiReferenceIds">ApiReferenceIds to load.</param>
        void PreloadActiveFields(int[] apiReferenceIds);

        /// <summary>
        /// Version of the metadata cache.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Number of active fields in the cache.
        /// </summary>
        int ActiveFieldCount { get; }

        /// <summary>
        /// Total number of fields in cache(including all active and deprecated fields).
        /// </summary>
        int TotalFieldCount { get; }
    }
}
