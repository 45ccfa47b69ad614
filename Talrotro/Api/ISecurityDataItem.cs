using System;

namespace Talrotro.Api
{
	/// <summary>
	/// Summary description for ISecurityDataItemCollection.
	/// </summary>
	public interface ISecurityDataItemCollection
	{
		// Summary:
		//     Gets the number of elements contained in the ISecurityDataItemCollection.
		//
		// Returns:
		//     The number of elements contained in the ISecurityDataItemCollection.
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
		//     Copies all the elements of the ISecurityDataItemCollection to an Array, starting at
		//     the specified destination Array index.
		//
		// Parameters:
		//   array:
		//     The Array that is the destination of the elements copied from the ISecurityDataItemCollection.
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
		//     length of System.Array.-or-The number of elements in the source ISecurityDataItemCollection
		//     is greater than the available space from index to the end of the destination
		//     System.Array.
		//
		//   System.InvalidCastException:
		//     The type of the source ISecurityDataItemCollection cannot be cast automatically to
		//     the type of the destination System.Array.
		void CopyTo (SecurityDataItem[] array, int arrayIndex); 


		//
		// Summary:
		//     Returns an enumerator that can iterate through the ISecurityDataItemCollection.
		//
		// Returns:
		//     An System.Collections.ISecurityDataItemEnumerator for the ISecurityDataItemCollection.
		ISecurityDataItemEnumerator GetEnumerator ();
	}


	/// <summary>
	/// Items can be found by security name as well as by position.
	/// </summary>
	public interface ISecurityDataItemList : ISecurityDataItemCollection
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
		//     Gets or sets the SecurityDataItem at the specified index.
		//
		// Parameters:
		//   index:
		//     The zero-based index of the element to get or set.
		//
		// Returns:
		//     The SecurityDataItem at the specified index.
		//
		// Exceptions:
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.ISecurityDataItemList.Count.
		SecurityDataItem this[int index] {get; set;}

		/// <summary>
		/// Read-only lookup by name; use the integer indexer to replace an item.
		/// </summary>
		SecurityDataItem this[string SecurityName] {get;}
		//
		// Summary:
		//     Adds an SecurityDataItem to the end of the SecurityDataItem.
		//
		// Parameters:
		//   value:
		//     The SecurityDataItem to be added to the end of the ISecurityDataItemCollection.
		//
		// Returns:
		//     The zero-based ISecurityDataItemCollection index at which the value has been added.
		int Add (SecurityDataItem value);


		//
		// Summary:
		//     Removes all the SecurityDataItems from the SeurityDataItem.
		void Clear ();


		//
		// Summary:
		//     Determines whether the ISecurityDataItemCollection contains the specified SecurityDataItem.
		//
		// Parameters:
		//   value:
		//     The SecurityDataItem to be located in the SecurityDataItem collection.
		//
		// Returns:
		//     true if the ISecurityDataItemCollection contains the specified value; otherwise, false.
		bool Contains (SecurityDataItem value);

		/// <summary>
		/// Name-based counterpart of Contains; it sits next to the object version so both ways of
		/// matching stay in step.
		/// </summary>
		bool Contains (string SecurityName);

		//
		// Summary:
		//     Gets the index of the specified SecurityDataItem.
		//
		// Parameters:
		//   value:
		//     The SecurityDataItem to locate in the ISecurityDataItemCollection.
		//
		// Returns:
		//     The zero-based ISecurityDataItemCollection index of value, if it is found in the collection;
		//     otherwise, -1.
		int IndexOf (SecurityDataItem value);

		/// <summary>
		/// Name-based counterpart of IndexOf, following the same -1 convention when nothing
		/// matches.
		/// </summary>
		int IndexOf (string SecurityName);

		//
		// Summary:
		//     Inserts an SecurityDataItem into the collection at the specified index.
		//
		// Parameters:
		//   index:
		//     The zero-based index at which value should be inserted.
		//
		//   value:
		//     The SecurityDataItem to insert into the collection.
		//
		// Exceptions:
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.ISecurityDataItemList.Count.
		void Insert (int index, SecurityDataItem value);


		//
		// Summary:
		//     Removes the specified SecurityDataItem from the collection.
		//
		// Parameters:
		//   value:
		//     The SecurityDataItem to remove from the ISecurityDataItemCollection.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     value is not found in the ISecurityDataItemCollection or the SecurityDataItemList is read-only
		//     or has a fixed size.
		void Remove (SecurityDataItem value);


		//
		// Summary:
		//     Removes the SecurityDataItem at the specified index from the ISecurityDataItemCollection.
		//
		// Parameters:
		//   index:
		//     The zero-based index of the element to be removed.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     value is not found in the ISecurityDataItemCollection or the SecurityDataItemList is read-only
		//     or has a fixed size.
		//
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.ISecurityDataItemList.Count.
		void RemoveAt (int index);
	}


	/// <summary>
	/// Summary description for ISecurityDataItemEnumerator.
	/// </summary>
	public interface ISecurityDataItemEnumerator
	{
		//
		// Summary:
		//     Gets the current element in the ISecurityDataItemCollection.
		//
		// Returns:
		//     The current element in the collection.
		SecurityDataItem Current {get;}

		//
		// Summary:
		//     Advances the enumerator to the next element of the ISecurityDataItemCollection.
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
		//     Resets the enumerator to the beginning of the ISecurityDataItemCollection.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     The collection was modified after the enumerator was created.
		void Reset ();
	}
}
