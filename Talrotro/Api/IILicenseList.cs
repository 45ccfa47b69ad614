using System;

using Talrotro.PriroRa.PriroRaProtocol;

using Talrotro.PriroRa.BBCommProtocol;
using System.Windows.Forms;

namespace Talrotro.Api
{
	/// <summary>
	/// Interface for internal API License objects.
	/// </summary>
	internal interface IILicenseList : IILicenseCollection
	{
		//
		// Summary:
		//     Gets a value indicating whether the collection has a fixed size.
		//
		// Returns:
		//     true if the collection has a fixed size; otherwise, false.
		bool IsFixedSize { get; }
		//
		// Summary:
		//     Gets a value indicating whether the collection is read-only.
		//
		// Returns:
		//     true if the collection is read-only; otherwise, false.
		bool IsReadOnly { get; }
		
		//
		// Summary:
		//     Gets or sets the ILicense at the specified index.
		//
		// Parameters:
		//   index:
		//     The zero-based index of the element to get or set.
		//
		// Returns:
		//     The ILicense at the specified index.
		//
		// Exceptions:
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.IILicenseList.Count.
		ILicense this[int index] { get; set; }

		//
		// Summary:
		//     Adds an ILicense to the end of the ILicenseCollection.
		//
		// Parameters:
		//   value:
		//     The ILicense to be added to the end of the ILicenseCollection.
		//
		// Returns:
		//     The zero-based ILicenseCollection index at which the value has been added.
		int Add (ILicense value);
		//
		// Summary:
		//     Removes all the ILicenses from the ILicenseCollection.
		void Clear ();
		//
		// Summary:
		//     Determines whether the ILicenseCollection contains the specified ILicense.
		//
		// Parameters:
		//   value:
		//     The ILicense to be located in the ILicenseCollection collection.
		//
		// Returns:
		//     true if the ILicenseCollection contains the specified value; otherwise, false.
		bool Contains (ILicense value);
		//
		// Summary:
		//     Gets the index of the specified ILicense.
		//
		// Parameters:
		//   value:
		//     The ILicense to locate in the ILicenseCollection.
		//
		// Returns:
		//     The zero-based ILicenseCollection index of value, if it is found in the collection;
		//     otherwise, -1.
		int IndexOf (ILicense value);
		//
		// Summary:
		//     Inserts an ILicense into the collection at the specified index.
		//
		// Parameters:
		//   index:
		//     The zero-based index at which value should be inserted.
		//
		//   value:
		//     The ILicense to insert into the collection.
		//
		// Exceptions:
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.IILicenseList.Count.
		void Insert (int index, ILicense value);
		//
		// Summary:
		//     Removes the specified ILicense from the collection.
		//
		// Parameters:
		//   value:
		//     The ILicense to remove from the ILicenseCollection.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     value is not found in the ILicenseCollection or the LicenseList is read-only
		//     or has a fixed size.
		void Remove (ILicense value);
		//
		// Summary:
		//     Removes the ILicense at the specified index from the ILicenseCollection.
		//
		// Parameters:
		//   index:
		//     The zero-based index of the element to be removed.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     value is not found in the ILicenseCollection or the LicenseList is read-only
		//     or has a fixed size.
		//
		//   System.IndexOutOfRangeException:
		//     index is less than zero or index is equal to or greater than System.Collections.IILicenseList.Count.
		void RemoveAt (int index);
	}
}
