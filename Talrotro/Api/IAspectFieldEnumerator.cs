namespace Talrotro.Api
{
	/// <summary>
	/// An interface to a simple iterator for an AspectFieldCollection.
	/// </summary>
	public interface IAspectFieldEnumerator
	{
		/// <summary>
		/// Advances the enumerator to the next element of the AspectFieldCollection.
		/// </summary>
		bool MoveNext();

		/// <summary>
		/// Gets the current element in the collection.
		/// </summary>
		AspectField Current {get;}

		/// <summary>
		/// Resets the enumerator to the beginning of the collection.
		/// </summary>
		void Reset();
	}
}
