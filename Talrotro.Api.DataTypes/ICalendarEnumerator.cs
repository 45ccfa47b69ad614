namespace Talrotro.Api.DataTypes
{
	/// <summary>
	/// Iterates over a list of calendars in a collection.
	/// </summary>
	public interface ICalendarEnumerator
	{
		/// <summary>
		/// Current item in sequence.
		/// </summary>
		MetaData.Calendar Current { get; }

		/// <summary>
		/// Moves to the next item in sequence.  Invalidates <see cref="Current"/> if returns false.
		/// Must call once before accessing <see cref="Current"/>.
		/// </summary>
		/// <returns>True if next item exists in sequence.  False if at end of sequence.</returns>
		bool MoveNext();

		/// <summary>
		/// Resets the sequence back to the beginning.  Invalidates the sequence.
		/// </summary>
		void Reset();
	}
}
