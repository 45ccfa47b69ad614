using System;

using MetaData = Talrotro.Api.DataTypes.MetaData;

namespace Talrotro.Api.DataTypes
{
	/// <summary>
	/// Common interface for all Field collections.
	/// </summary>
	public interface IFieldCollection
	{
		/// <summary>
		/// Count of items in this collection
		/// </summary>
		int Count { get; }
		
		/// <summary>
		/// Indicates if access to this collection is already thread-safe
		/// </summary>
		bool IsSynchronized { get; }

		/// <summary>
		/// Lock object for thread-safe access to collection
		/// </summary>
		object SyncRoot { get; }

		/// <summary>
		/// Copies the whole collection to another array.
		/// This method performs a shallow copy.
		/// </summary>
		/// <param name="array">Destination array</param>
		/// <param name="arrayIndex">Index into destination array where to copy</param>
		void CopyTo(Field[] array, int arrayIndex);

		/// <summary>
		/// Copies a range of this collection to a different collection.
		/// </summary>
		/// <param name="arrayIndex">Index of the first element to copy.</param>
		/// <param name="arrayCount">Number of elements to copy.</param>
		/// <returns>An Field collection.</returns>
		FieldCollection GetRange(int arrayIndex, int arrayCount);

		/// <summary>
		/// Gets an enumerator object to fetch items in this collection.
		/// </summary>
		/// <returns>Enumerator object</returns>
		IFieldEnumerator GetEnumerator();
	}
}
