using System;

using Talrotro.PriroRa.PriroRaProtocol;

using Talrotro.PriroRa.BBCommProtocol;
using System.Windows.Forms;

namespace Talrotro.Api
{
	/// <summary>
	/// Interface for internal API License objects.
	/// </summary>
	internal interface IILicenseEnumerator
	{
		//
		// Summary:
		//     Gets the current element in the ILicenseCollection.
		//
		// Returns:
		//     The current element in the collection.
		ILicense Current { get; }

		//
		// Summary:
		//     Advances the enumerator to the next element of the ILicenseCollection.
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
		//     Resets the enumerator to the beginning of the ILicenseCollection.
		//
		// Exceptions:
		//   System.InvalidOperationException:
		//     The collection was modified after the enumerator was created.
		void Reset ();
	}
}
