namespace Talrotro.Api
{
	/// <summary>
	/// Summary description for IAspectFieldItemEnumerator.
	/// </summary>
	public interface IAspectFieldItemEnumerator
	{
		/// <summary>
		/// Advances the enumerator to the next element of the AspectFieldItemCollection.
		/// </summary>
		bool MoveNext();

		/// <summary>
		/// Gets the current element in the collection.
		/// </summary>
		AspectFieldItem Current {get;}

		/// <summary>
		/// Resets the enumerator to the beginning of the collection.
		/// </summary>
		void Reset();
	}
}
