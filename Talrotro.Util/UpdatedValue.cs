namespace Talrotro.Util
{
	/// <summary>
	/// A value being edited: it remembers whether it was set since it was read.
	/// </summary>
	public class UpdatedValue<T>
	{
		private T _data;
		private bool _isUpdated;

		public UpdatedValue(T initial)
		{
			_data = initial;
		}

		public T Data
		{
			get { return _data; }
			set
			{
				_data = value;
				_isUpdated = true;
			}
		}

		public bool IsUpdated
		{
			get { return _isUpdated; }
		}
	}
}
