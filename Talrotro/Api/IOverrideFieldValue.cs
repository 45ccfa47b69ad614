using System;

namespace Talrotro.Api
{
	/// <summary>
	/// Summary description for IOverrideFieldValue.
	/// </summary>
	/// 
	public interface IOverrideFieldValueCollection
	{
		// Summary
		//		Gets the number of elements contained in the Collection.
		// Returns
		//		Count: The number of elements contained in the Collection.
		int Count {get;}
 
		// Summary:
		//     Gets a value indicating whether access to the collection is synchronized
		//     (thread-safe).
		// Returns:
		//     true if access to the collection is synchronized (thread-safe); otherwise, false.
		bool IsSynchronized {get;}

		// Summary:
		//     Gets an object that can be used to synchronize access to the collection.
		//
		// Returns:
		//     SyncRoot: An object that can be used to synchronize access to the collection.
		object SyncRoot {get;}
 
		// Summary:
		//     Copies all the elements of the Collection to an Array, starting at
		//     the specified destination Array index.
		//
		// Parameters:
		//   array:
		//     The Array that is the destination of the elements copied from the Collection.
		//     The Array must have zero based indexing.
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
		//     length of System.Array.-or-The number of elements in the source Collection
		//     is greater than the available space from index to the end of the destination
		//     System.Array.
		//
		//   System.InvalidCastException:
		//     The type of the source Collection cannot be cast automatically to
		//     the type of the destination System.Array.
		void CopyTo (OverrideFieldValue[] array, int arrayIndex);

		// Summary:
		//     Returns an enumerator that can iterate through the IOverrideFieldValueCollection.
		//
		// Returns:
		//     An IOverrideFieldValueEnumerator for the IOverrideFieldValueCollection.
		IOverrideFieldValueEnumerator GetEnumerator ();
	}


	/// <summary>
	/// Same list contract as the other typed lists, with OverrideFieldValue as the element type.
	/// </summary>
	public interface IOverrideFieldValueList : IOverrideFieldValueCollection
	{
		//
		// Summary:
		//     Gets a value indicating whether the collection has a fixed size.
		//
		// Returns:
		//     true if the collection has a fixed size; otherwise, false.
		bool IsFixedSize {get;}
 
		// Summary:
		//     Gets a value indicating whether the collection is read-only.
		//
		// Returns:
		//     IsReadOnly: true if the collection is read-only; otherwise, false.
		bool IsReadOnly {get;}

		// Summary:
		//     Gets or sets the IOverrideFieldValue at the specified index.
		//
		// Parameters:
		//   index:
		//     The zero-based index of the element to get or set.
		//
		// Returns:
		//     The IOverrideFieldValue at the specified index.
		//
		// Exceptions:
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.IOverrideFieldValueList.Count.
		OverrideFieldValue this[int index] {get; set;}
 
		// Summary:
		//     Adds an OverrideFieldValue to the end of the IOverrideFieldValueCollection.
		//
		// Parameters:
		//   value:
		//     The OverrideFieldValue to be added to the end of the IOverrideFieldValueCollection.
		//
		// Returns:
		//     The zero-based IOverrideFieldValueCollection index at which the value has been added.
		int Add (OverrideFieldValue value);

		// Summary:
		//     Removes all the OverrideFieldValue from the IOverrideFieldValueCollection.
		void Clear ();

		// Summary:
		//     Determines whether the IOverrideFieldValueCollection contains the specified OverrideFieldValue.
		//
		// Parameters:
		//   value:
		//     The OverrideFieldValue to be located in the IOverrideFieldValueCollection collection.
		//
		// Returns:
		//     true if the IOverrideFieldValueCollection contains the specified value; otherwise, false.
		bool Contains (OverrideFieldValue value);

		// Summary:
		//     Gets the index of the specified OverrideFieldValue.
		//
		// Parameters:
		//   value:
		//     The OverrideFieldValue to locate in the IOverrideFieldValueCollection.
		//
		// Returns:
		//     The zero-based IOverrideFieldValueCollection index of value, if it is found in the collection;
		//     otherwise, -1.
		int IndexOf (OverrideFieldValue value);
 
		// Summary:
		//     Inserts an OverrideFieldValue into the collection at the specified index.
		//
		// Parameters:
		//   index:
		//     The zero-based index at which value should be inserted.
		//
		//   value:
		//     The OverrideFieldValue to insert into the collection.
		//
		// Exceptions:
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.IOverrideFieldValueList.Count.
		void Insert (int index, OverrideFieldValue value);

		// Summary:
		//     Removes the specified OverrideFieldValue from the collection.
		//
		// Parameters:
		//   value:
		//     The OverrideFieldValue to remove from the IOverrideFieldValueCollection.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     value is not found in the IOverrideFieldValueCollection or the IOverrideFieldValueList is read-only
		//     or has a fixed size.
		void Remove (OverrideFieldValue value);
 
		// Summary:
		//     Removes the OverrideFieldValue at the specified index from the IOverrideFieldValueCollection.
		//
		// Parameters:
		//   index:
		//     The zero-based index of the element to be removed.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     value is not found in the IOverrideFieldValueCollection or the IOverrideFieldValueList is read-only
		//     or has a fixed size.
		//
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.IOverrideFieldValueList.Count.
		void RemoveAt (int index);
  	}

	/// <summary>
	/// Typed enumerator so callers get OverrideFieldValue without casting.
	/// </summary>
	public interface IOverrideFieldValueEnumerator
	{
		//    Gets the current element in the IOverrideFieldValueCollection.
		OverrideFieldValue Current {get;}

		// Summary:
		//     Advances the enumerator to the next element of the IOverrideFieldValueCollection.
		//Returns:
		//     true if the enumerator was successfully advanced to the next element; false
		//     if the enumerator has passed the end of the collection.
		// Exceptions:
		//   System.InvalidOperationException:
		//     The collection was modified after the enumerator was created.
		bool MoveNext();
 
		// Summary:
		//     Resets the enumerator to the beginning of the IOverrideFieldValueCollection.
		// Exceptions:
		//   System.InvalidOperationException:
		//     The collection was modified after the enumerator was created.
		void Reset ();
	}
}
