using System;

namespace Talrotro.Api
{
	/// <summary>
	/// Summary description for IRestrictionCollection.
	/// </summary>
	public interface IRestrictionCollection
	{


		// Summary:
		//     Gets the number of elements contained in the IRestrictionCollection.
		//
		// Returns:
		//     The number of elements contained in the IRestrictionCollection.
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
		//     Copies all the elements of the IRestrictionCollection to an Array, starting at
		//     the specified destination Array index.
		//
		// Parameters:
		//   array:
		//     The Array that is the destination of the elements copied from the IRestrictionCollection.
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
		//     length of System.Array.-or-The number of elements in the source IRestrictionCollection
		//     is greater than the available space from index to the end of the destination
		//     System.Array.
		//
		//   System.InvalidCastException:
		//     The type of the source IRestrictionCollection cannot be cast automatically to
		//     the type of the destination System.Array.
		void CopyTo (Restriction[] array, int arrayIndex); 


		//
		// Summary:
		//     Returns an enumerator that can iterate through the IRestrictionCollection.
		//
		// Returns:
		//     An System.Collections.IRestrictionEnumerator for the IRestrictionCollection.
		IRestrictionEnumerator GetEnumerator ();
	}


	/// <summary>
	/// Summary description for IRestrictionList.
	/// </summary>
	public interface IRestrictionList : IRestrictionCollection
	{
		//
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
		//     Gets or sets the Restriction at the specified index.
		//
		// Parameters:
		//   index:
		//     The zero-based index of the element to get or set.
		//
		// Returns:
		//     The Restriction at the specified index.
		//
		// Exceptions:
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.IRestrictionList.Count.
		Restriction this[int index] {get; set;}


		//
		// Summary:
		//     Adds an Restriction to the end of the Restriction.
		//
		// Parameters:
		//   value:
		//     The Restriction to be added to the end of the IRestrictionCollection.
		//
		// Returns:
		//     The zero-based IRestrictionCollection index at which the value has been added.
		int Add (Restriction value);


		//
		// Summary:
		//     Removes all the Restrictions from the Restriction.
		void Clear ();


		//
		// Summary:
		//     Determines whether the IRestrictionCollection contains the specified Restriction.
		//
		// Parameters:
		//   value:
		//     The Restriction to be located in the Restriction collection.
		//
		// Returns:
		//     true if the IRestrictionCollection contains the specified value; otherwise, false.
		bool Contains (Restriction value);


		//
		// Summary:
		//     Gets the index of the specified Restriction.
		//
		// Parameters:
		//   value:
		//     The Restriction to locate in the IRestrictionCollection.
		//
		// Returns:
		//     The zero-based IRestrictionCollection index of value, if it is found in the collection;
		//     otherwise, -1.
		int IndexOf (Restriction value);


		//
		// Summary:
		//     Inserts an Restriction into the collection at the specified index.
		//
		// Parameters:
		//   index:
		//     The zero-based index at which value should be inserted.
		//
		//   value:
		//     The Restriction to insert into the collection.
		//
		// Exceptions:
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.IRestrictionList.Count.
		void Insert (int index, Restriction value);


		//
		// Summary:
		//     Removes the specified Restriction from the collection.
		//
		// Parameters:
		//   value:
		//     The Restriction to remove from the IRestrictionCollection.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     value is not found in the IRestrictionCollection or the IRestrictionList is read-only
		//     or has a fixed size.
		void Remove (Restriction value);


		//
		// Summary:
		//     Removes the Restriction at the specified index from the IRestrictionCollection.
		//
		// Parameters:
		//   index:
		//     The zero-based index of the element to be removed.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     value is not found in the IRestrictionCollection or the IRestrictionList is read-only
		//     or has a fixed size.
		//
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.IRestrictionList.Count.
		void RemoveAt (int index);
	}


	/// <summary>
	/// Summary description for IRestrictionEnumerator.
	/// </summary>
	public interface IRestrictionEnumerator
	{
	
		//
		// Summary:
		//     Gets the current element in the IRestrictionCollection.
		//
		// Returns:
		//     The current element in the collection.
		Restriction Current {get;}

		//
		// Summary:
		//     Advances the enumerator to the next element of the IRestrictionCollection.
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
		//     Resets the enumerator to the beginning of the IRestrictionCollection.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     The collection was modified after the enumerator was created.
		void Reset ();
	}
}
