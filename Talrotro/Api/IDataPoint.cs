using System;

namespace Talrotro.Api
{
	/// <summary>
	/// Interface to a Data Point object.
	/// </summary>
	public interface IDataPoint
	{
		/// <summary>
		/// Returns the timestamp if any associated with this Datapoint.
		/// </summary>
		DateTime Time {get;}

		/// <summary>
		/// Returns a value that represents this Datapoint
		/// </summary>
		object Value {get;}

		/// <summary>
		/// Indicates if this datapoint represents an error.
		/// </summary>
		bool IsError{get;}
 
		/// <summary>
		/// If the datapoint is an error, this will return the error object.
		/// </summary>
		ReplyError ReplyError {get;}

		/// <summary>
		/// Indicates if this datapoint has chidren datapoints representing values for sub-fields of this data point
		/// </summary>
		bool HasChildren {get;}

		/// <summary>
		/// Returns the collection of subFields.
		/// </summary>
		DataPointsCollection DataPoints {get;}

		/// <summary>
		/// Used to get a string representation of the datapoint. If the GetAsInternalFormat property is tre, this will return the internal
		/// representation of the value.
		/// <returns>A string representing the datapoint</returns>
		string ToString();
	}

	/// <summary>
	/// Interface for a collection of IDataPoint objects.
	/// </summary>
	public interface IDataPointCollection
	{
		// Summary:
		//     Gets the number of elements contained in the IDataPointCollection.
		//
		// Returns:
		//     The number of elements contained in the IDataPointCollection.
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
		//     Copies all the elements of the IDataPointCollection to an Array, starting at
		//     the specified destination Array index.
		//
		// Parameters:
		//   array:
		//     The Array that is the destination of the elements copied from the IDataPointCollection.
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
		//     length of System.Array.-or-The number of elements in the source IDataPointCollection
		//     is greater than the available space from index to the end of the destination
		//     System.Array.
		//
		//   System.InvalidCastException:
		//     The type of the source IDataPointCollection cannot be cast automatically to
		//     the type of the destination System.Array.
		void CopyTo (DataPoint[] array, int arrayIndex); 


		//
		// Summary:
		//     Returns an enumerator that can iterate through the IDataPointCollection.
		//
		// Returns:
		//     An System.Collections.IDataPointEnumerator for the IDataPointCollection.
		IDataPointEnumerator GetEnumerator ();
	}


	/// <summary>
	/// DataPoint list; BulkFldsParser nests one of these per column inside each top-level
	/// DataPoint.
	/// </summary>
	public interface IDataPointList : IDataPointCollection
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
		//     Gets or sets the DataPoint at the specified index.
		//
		// Parameters:
		//   index:
		//     The zero-based index of the element to get or set.
		//
		// Returns:
		//     The DataPoint at the specified index.
		//
		// Exceptions:
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.IDataPointList.Count.
		DataPoint this[int index] {get; set;}


		//
		// Summary:
		//     Adds an DataPoint to the end of the DataPoint.
		//
		// Parameters:
		//   value:
		//     The DataPoint to be added to the end of the IDataPointCollection.
		//
		// Returns:
		//     The zero-based IDataPointCollection index at which the value has been added.
		int Add (DataPoint value);


		//
		// Summary:
		//     Removes all the DataPoints from the DataPoint.
		void Clear ();


		//
		// Summary:
		//     Determines whether the IDataPointCollection contains the specified DataPoint.
		//
		// Parameters:
		//   value:
		//     The DataPoint to be located in the DataPoint collection.
		//
		// Returns:
		//     true if the IDataPointCollection contains the specified value; otherwise, false.
		bool Contains (DataPoint value);


		//
		// Summary:
		//     Gets the index of the specified DataPoint.
		//
		// Parameters:
		//   value:
		//     The DataPoint to locate in the IDataPointCollection.
		//
		// Returns:
		//     The zero-based IDataPointCollection index of value, if it is found in the collection;
		//     otherwise, -1.
		int IndexOf (DataPoint value);


		//
		// Summary:
		//     Inserts an DataPoint into the collection at the specified index.
		//
		// Parameters:
		//   index:
		//     The zero-based index at which value should be inserted.
		//
		//   value:
		//     The DataPoint to insert into the collection.
		//
		// Exceptions:
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.IDataPointList.Count.
		void Insert (int index, DataPoint value);


		//
		// Summary:
		//     Removes the specified DataPoint from the collection.
		//
		// Parameters:
		//   value:
		//     The DataPoint to remove from the IDataPointCollection.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     value is not found in the IDataPointCollection or the IDataPointList is read-only
		//     or has a fixed size.
		void Remove (DataPoint value);


		//
		// Summary:
		//     Removes the DataPoint at the specified index from the IDataPointCollection.
		//
		// Parameters:
		//   index:
		//     The zero-based index of the element to be removed.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     value is not found in the IDataPointCollection or the IDataPointList is read-only
		//     or has a fixed size.
		//
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.IDataPointList.Count.
		void RemoveAt (int index);

	}


	/// <summary>
	/// Summary description for IDataPointEnumerator.
	/// </summary>
	public interface IDataPointEnumerator
	{
		//
		// Summary:
		//     Gets the current element in the IDataPointCollection.
		//
		// Returns:
		//     The current element in the collection.
		DataPoint Current {get;}


		//
		// Summary:
		//     Advances the enumerator to the next element of the IDataPointCollection.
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
		//     Resets the enumerator to the beginning of the IDataPointCollection.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     The collection was modified after the enumerator was created.
		void Reset ();
 
	}
}
