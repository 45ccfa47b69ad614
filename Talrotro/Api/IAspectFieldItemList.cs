namespace Talrotro.Api
{
	/// <summary>
	/// Summary description for IAspectFieldItemList.
	/// </summary>
	public interface IAspectFieldItemList : IAspectFieldItemCollection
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
		/// Gets the AspectFieldItem at the specified index.
		/// </summary>
		AspectFieldItem this[int index] {get; set;}

		/// <summary>
		/// Adds an AspectFieldItem to the end of the AspectFieldItemCollection.
		/// </summary>
		int Add(AspectFieldItem value);

		/// <summary>
		/// Removes all the AspectFieldItems from the AspectFieldItemCollection.
		/// </summary>
		void Clear();

		/// <summary>
		/// Determines whether the AspectFieldItemCollection contains the specified AspectFieldItem.
		/// </summary>
		bool Contains(AspectFieldItem value);

		/// <summary>
		/// Gets the index of the specified AspectFieldItem.
		/// </summary>
		int IndexOf(AspectFieldItem value);

		/// <summary>
		/// Inserts an AspectFieldItem into the collection at the specified index.
		/// </summary>
		void Insert(int index, AspectFieldItem value);

		/// <summary>
		/// Removes the specified AspectFieldItem from the collection.
		/// </summary>
		void Remove(AspectFieldItem value);

		/// <summary>
		/// Removes the AspectFieldItem at the specified index from the AspectFieldItemCollection.
		/// </summary>
		void RemoveAt(int index);
	}
}
