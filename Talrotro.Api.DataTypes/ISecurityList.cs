using System;

using MetaData = Talrotro.Api.DataTypes.MetaData;

namespace Talrotro.Api.DataTypes
{
	/// <summary>
	/// Represents a collection of Securitys that can be individually accessed by index.
	/// Mutable.
	/// </summary>
	public interface ISecurityList : ISecurityCollection
	{
		/// <summary>
		/// If this list can only have a fixed number of items.  Always returns false.
		/// </summary>
		bool IsFixedSize { get; }

		/// <summary>
		/// If this list can be modified.
		/// </summary>
		bool IsReadOnly { get; }

		/// <summary>
		/// Accesses this list via a zero-based index.
		/// </summary>
		Security this[int index] { get; set; }

		/// <summary>
		/// Adds the avlue to the end of this list.
		/// </summary>
		/// <returns>Index of the newly added element.</returns>
		int Add(Security value);

		/// <summary>
		/// Clears the list.  Does nothing if the collection is not mutable.
		/// </summary>
		void Clear();

		/// <summary>
		/// Returns a value indicating if the value is contained in this list.
		/// </summary>
		bool Contains(Security value);

		/// <summary>
		/// Gets the index of the value in this list.  -1 if no such element.
		/// </summary>
		int IndexOf(Security value);

		/// <summary>
		/// Inserts the value at the specified zero-based index.
		/// </summary>
		void Insert(int index, Security value);

		/// <summary>
		/// Removes the specified element from this list.  Does nothing if element is not in list.
		/// </summary>
		void Remove(Security value);

		/// <summary>
		/// Removes the element from this list at the specified zero-based index.
		/// </summary>
		void RemoveAt(int index);
	}
}
