using System;

namespace Talrotro.Api
{
	/// <summary>
	/// Interface to a collection of FieldData items.
	/// </summary>
	public interface IFieldDataItemCollection
	{		
		// Summary:
		//     Gets the number of elements contained in the FieldDataItemCollection.
		//
		// Returns:
		//     The number of elements contained in the FieldDataItemCollection.
		int Count {get;}


		//
		// Summary:
		//     Gets a value indicating whether access to the collection is synchronized
		//     (thread-safe).
		//
		// Returns:
		//     true if access to the collection is synchronized (thread-safe); otherwise, false.
		bool IsSynchronized {get;}


		//
		// Summary:
		//     Gets an object that can be used to synchronize access to the collection.
		//
		// Returns:
		//     An object that can be used to synchronize access to the collection.
		object SyncRoot {get;}


		//
		// Summary:
		//     Copies all the elements of the FieldDataItemCollection to an Array, starting at
		//     the specified destination Array index.
		//
		// Parameters:
		//   array:
		//     The Array that is the destination of the elements copied from the FieldDataItemCollection.
		//     The System.Array must have zero based indexing.
		//
		//   arrayIndex:
		//     The zero-based index in System.Array at which copying begins.
		//
		// Exceptions:
		//   System.ArgumentNullException:
		//     System.Array is null.
		//
		//   System.ArgumentOutOfRangeException:
		//     System.Array is multidimensional.-or-Index is equal to or greater than the
		//     length of System.Array.-or-The number of elements in the source FieldDataItemCollection
		//     is greater than the available space from index to the end of the destination
		//     System.Array.
		//
		//   System.InvalidCastException:
		//     The type of the source FieldDataItemCollection cannot be cast automatically to
		//     the type of the destination System.Array.
		void CopyTo (FieldDataItem[] array, int arrayIndex); 


		//
		// Summary:
		//     Returns an enumerator that can iterate through the FieldDataItemCollection.
		//
		// Returns:
		//     An System.Collections.FieldDataItemEnumerator for the FieldDataItemCollection.
		IFieldDataItemEnumerator GetEnumerator ();
	}


	/// <summary>
	/// The string indexer looks items up by field mnemonic, so duplicate mnemonics make lookup
	/// ambiguous.
	/// </summary>
	public interface IFieldDataItemList : IFieldDataItemCollection
	{
		// Summary:
		//     Gets a value indicating whether the collection has a fixed size.
		//
		// Returns:
		//     true if the collection has a fixed size; otherwise, false.
		bool IsFixedSize {get;}


		//
		// Summary:
		//     Gets a value indicating whether the collection is read-only.
		//
		// Returns:
		//     true if the collection is read-only; otherwise, false.
		bool IsReadOnly {get;}
		
		//
		// Summary:
		//     Gets or sets the FieldDataItem at the specified index.
		//
		// Parameters:
		//   index:
		//     The zero-based index of the element to get or set.
		//
		// Returns:
		//     The FieldDataItem at the specified index.
		//
		// Exceptions:
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.IFieldDataItemList.Count.
		FieldDataItem this[int index] {get; set;}
		/// <summary>
		/// Read-only lookup by mnemonic. Items can only be replaced by position.
		/// </summary>
		FieldDataItem this[string FieldMnemonic] {get;}


		//
		// Summary:
		//     Adds an FieldDataItem to the end of the FieldDataItem.
		//
		// Parameters:
		//   value:
		//     The FieldDataItem to be added to the end of the FieldDataItemCollection.
		//
		// Returns:
		//     The zero-based FieldDataItemCollection index at which the value has been added.
		int Add (FieldDataItem value);


		//
		// Summary:
		//     Removes all the FieldDataItems from the FieldDataItemCollection.
		void Clear ();


		//
		// Summary:
		//     Determines whether the FieldDataItemCollection contains the specified FieldDataItem.
		//
		// Parameters:
		//   value:
		//     The FieldDataItem to be located in the FieldDataItem collection.
		//
		// Returns:
		//     true if the FieldDataItemCollection contains the specified value; otherwise, false.
		bool Contains (FieldDataItem value);


		//
		// Summary:
		//     Gets the index of the specified FieldDataItem.
		//
		// Parameters:
		//   value:
		//     The FieldDataItem to locate in the FieldDataItemCollection.
		//
		// Returns:
		//     The zero-based FieldDataItemCollection index of value, if it is found in the collection;
		//     otherwise, -1.
		int IndexOf (FieldDataItem value);


		//
		// Summary:
		//     Inserts an FieldDataItem into the collection at the specified index.
		//
		// Parameters:
		//   index:
		//     The zero-based index at which value should be inserted.
		//
		//   value:
		//     The FieldDataItem to insert into the collection.
		//
		// Exceptions:
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.IFieldDataItemList.Count.
		void Insert (int index, FieldDataItem value);


		//
		// Summary:
		//     Removes the specified FieldDataItem from the collection.
		//
		// Parameters:
		//   value:
		//     The FieldDataItem to remove from the FieldDataItemCollection.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     value is not found in the FieldDataItemCollection or the IFieldDataItemList is read-only
		//     or has a fixed size.
		void Remove (FieldDataItem value);


		//
		// Summary:
		//     Removes the FieldDataItem at the specified index from the FieldDataItemCollection.
		//
		// Parameters:
		//   index:
		//     The zero-based index of the element to be removed.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     value is not found in the FieldDataItemCollection or the IFieldDataItemList is read-only
		//     or has a fixed size.
		//
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.IFieldDataItemList.Count.
		void RemoveAt (int index);

	}


	/// <summary>
	/// Summary description for IFieldDataItemEnumerator.
	/// </summary>
	public interface IFieldDataItemEnumerator
	{
	
		//
		// Summary:
		//     Gets the current element in the IFieldDataItemCollection.
		//
		// Returns:
		//     The current element in the collection.
		FieldDataItem Current {get;}


		//
		// Summary:
		//     Advances the enumerator to the next element of the IFieldDataItemCollection.
		//
		// Returns:
		//     true if the enumerator was successfully advanced to the next element; false
		//     if the enumerator has passed the end of the collection.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     The collection was modified after the enumerator was created.
		bool MoveNext();


		//
		// Summary:
		//     Resets the enumerator to the beginning of the IFieldDataItemCollection.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     The collection was modified after the enumerator was created.
		void Reset ();
	}
}
