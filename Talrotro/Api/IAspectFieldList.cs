namespace Talrotro.Api
{
	/// <summary>
	/// Summary description for IAspectFieldList.
	/// </summary>
	public interface IAspectFieldList : IAspectFieldCollection
	{
		/// <summary>
		/// Gets a value indicating whether the collection has a fixed size.
		/// </summary>
		bool IsFixedSize {get;}

		/// <summary>
		/// Gets a value indicating whether the collection is read-only.
		/// </summary>
		bool IsReadOnly {get;}

		/// <summary>
		/// Gets the AspectField at the specified index.
		/// </summary>
		AspectField this[int index] {get; set;}

		/// <summary>
		/// Adds an AspectField to the end of the AspectFieldCollection.
		/// </summary>
		int Add(AspectField value);

		/// <summary>
		/// Removes all the AspectFields from the AspectFieldCollection.
		/// </summary>
		void Clear();

		/// <summary>
		/// Determines whether the AspectFieldCollection contains the specified AspectField.
		/// </summary>
		bool Contains(AspectField value);

		/// <summary>
		/// Gets the index of the specified AspectField.
		/// </summary>
		int IndexOf(AspectField value);

		/// <summary>
		/// Inserts an AspectField into the collection at the specified index.
		/// </summary>
		void Insert(int index, AspectField value);

		/// <summary>
		/// Removes the specified AspectField from the collection.
		/// </summary>
		void Remove(AspectField value);

		/// <summary>
		/// Removes the AspectField at the specified index from the AspectFieldCollection.
		/// </summary>
		void RemoveAt(int index);
	}
}
