using System;

namespace Talrotro.Api.DataTypes
{
	/// <summary>
	/// Common interface for all Security collections.
	/// </summary>
	public interface ISecurityCollection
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
		void CopyTo(Security[] array, int arrayIndex);

		/// <summary>
		/// Gets an enumerator object to fetch items in this collection.
		/// </summary>
		/// <returns>Enumerator object</returns>
		ISecurityEnumerator GetEnumerator();
	}
}
