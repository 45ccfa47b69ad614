namespace Talrotro.Api
{
	/// <summary>
	/// An interface to a collection of AspectField enums.
	/// </summary>
	public interface IAspectFieldCollection
	{
 		/// <summary>
 		/// Gets the number of elements contained in the AspectFieldCollection.
 		/// </summary>
		int Count {get;}

		/// <summary>
		/// Gets a value indicating whether access to the collection is synchronized
		/// </summary>
		bool IsSynchronized {get;}

		/// <summary>
		/// Gets an object that can be used to synchronize access to the collection.
		/// </summary>
		object SyncRoot {get;}
 
		/// <summary>
		/// Copies all the elements of the AspectFieldCollection to an AspectField array, 
		/// starting at the specified destination array index.
		/// </summary>
		void CopyTo(AspectField[] array, int arrayIndex);

		/// <summary>
		/// Returns an enumerator that can iterate through the AspectFieldCollection.
		/// </summary>
		IAspectFieldEnumerator GetEnumerator();
	}

	/// <summary>
	/// An interface to a collection of AspectFieldItem objects.
	/// </summary> 
	public interface IAspectFieldItemCollection
	{
		/// <summary>
		/// Gets the number of elements contained in the AspectFieldItemCollection.
		/// </summary>
		int Count {get;}


		/// <summary>
		/// Gets a value indicating whether access to the collection is synchronized
		/// </summary>
		bool IsSynchronized {get;}


		/// <summary>
		/// Gets an object that can be used to synchronize access to the collection.
		/// </summary>
		object SyncRoot {get;}


		/// <summary>
		/// Copies all the elements of the AspectFieldItemCollection to an AspectFieldItem array, 
		/// starting at the specified destination array index.
		/// </summary>
		void CopyTo(AspectFieldItem[] array, int arrayIndex);


		/// <summary>
		/// Returns an enumerator that can iterate through the AspectFieldItemCollection.
		/// </summary>  
		IAspectFieldItemEnumerator GetEnumerator();
	}
}
