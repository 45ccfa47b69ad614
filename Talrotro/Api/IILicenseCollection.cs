using System;

using Talrotro.PriroRa.PriroRaProtocol;

using Talrotro.PriroRa.BBCommProtocol;
using System.Windows.Forms;

namespace Talrotro.Api
{
	/// <summary>
	/// Interface for internal API License objects.
	/// </summary>
	internal interface IILicenseCollection
	{
		// Summary:
		//     Gets the number of elements contained in the Collection.
		//
		// Returns:
		//     The number of elements contained in the Collection.
		int Count { get; }

		//
		// Summary:
		//     Gets a value indicating whether access to the collection is synchronized
		//     (thread-safe).
		//
		// Returns:
		//     true if access to the collection is synchronized (thread-safe); otherwise, false.
		bool IsSynchronized { get; }
		//
		// Summary:
		//     Gets an object that can be used to synchronize access to the collection.
		//
		// Returns:
		//     An object that can be used to synchronize access to the collection.
		object SyncRoot { get; }

		//
		// Summary:
		//     Copies all the elements of the ILicenseCollection to an Array, starting at
		//     the specified destination Array index.
		//
		// Parameters:
		//   array:
		//     The Array that is the destination of the elements copied from the ILicenseCollection.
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
		//     length of System.Array.-or-The number of elements in the source ILicenseCollection
		//     is greater than the available space from index to the end of the destination
		//     System.Array.
		//
		//   System.InvalidCastException:
		//     The type of the source ILicenseCollection cannot be cast automatically to
		//     the type of the destination System.Array.
		void CopyTo (ILicense[] array, int arrayIndex);
	
		//
		// Summary:
		//     Returns an enumerator that can iterate through the ILicenseCollection.
		//
		// Returns:
		//     An System.Collections.IILicenseEnumerator for the ILicenseCollection.
		IILicenseEnumerator GetEnumerator ();
	}
}
