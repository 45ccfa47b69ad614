/*
 * Holds one reply value with its error, a time or a sequence number, and optional child data
 * points. Every constructor and SetDataPoint overload sets all five fields. A point is either
 * time-keyed, with sequence -1, or sequence-keyed, with time MinValue. SetDataPoint and Reset let
 * one instance be refilled in place instead of allocating a new one. The read side merges two
 * error sources, so a value that is itself a ReplyError also counts as the error.
 */
using System;

namespace Talrotro.Api
{
	public class DataPoint : IDataPoint
	{
		DataPoint() {}

		internal DataPoint(ReplyError replyError, Object val, DateTime time)
		{
			_replyError = replyError;
			_value = val;
			_time = time;
			_dataPoints = null;
			_sequence = -1;
		}

		internal DataPoint(ReplyError replyError, Object val, long sequence)
		{
			_replyError = replyError;
			_value = val;
			_sequence = sequence;
			_time = System.DateTime.MinValue;
			_dataPoints = null;
		}

		internal DataPoint(ReplyError replyError, Object val, DateTime time, DataPointsCollection dataPoints)
		{
			_replyError = replyError;
			_value = val;
			_time = time;
			_dataPoints = dataPoints;
			_sequence = -1;
		}

		internal DataPoint(ReplyError replyError, Object val, long sequence, DataPointsCollection dataPoints)
		{
			_replyError = replyError;
			_value = val;
			_sequence = sequence;
			_dataPoints = dataPoints;
			_time = System.DateTime.MinValue;
		}
		
		/// <summary>
		/// Returns the point to its empty state: no error, no value, MinValue time, sequence -1 and
		/// no children, so IsError and HasChildren both read false.
		/// </summary>
		internal void Reset()
		{
			_replyError = null;
			_value = null;
			_time = System.DateTime.MinValue;
			_sequence = -1;
			_dataPoints = null;
		}

		internal void SetDataPoint(ReplyError replyError, Object val, DateTime time)
		{
			_replyError = replyError;
			_value = val;
			_time = time;
			_dataPoints = null;
			_sequence = -1;
		}

		internal void SetDataPoint(ReplyError replyError, Object val, long sequence)
		{
			_replyError = replyError;
			_value = val;
			_sequence = sequence;
			_time = System.DateTime.MinValue;
			_dataPoints = null;
		}

		internal void SetDataPoint(ReplyError replyError, Object val, DateTime time, DataPointsCollection dataPoints)
		{
			_replyError = replyError;
			_value = val;
			_time = time;
			_dataPoints = dataPoints;
			_sequence = -1;
		}

		internal void SetDataPoint(ReplyError replyError, Object val, long sequence, DataPointsCollection dataPoints)
		{
			_replyError = replyError;
			_value = val;
			_sequence = sequence;
			_dataPoints = dataPoints;
			_time = System.DateTime.MinValue;
		}
		
		public ReplyError ReplyError
		{
			get
			{
				// The value is checked first, so an error stored as the value wins over
				// _replyError; for example, value = error A and _replyError = error B returns A.
				if (_value is ReplyError)
				{
					return _value as ReplyError;
				}
				return _replyError;
			}
		}

		public Object Value
		{
			get
			{
				// With no value but an error set, the error is returned as the value, so callers
				// that read only Value still see it.
				if (_value == null && _replyError != null)
				{
					return _replyError;
				}
				return _value;
			}
		}

		public DateTime Time
		{
			get {return _time;}
		}

		public bool IsError
		{
			get
			{
				// Either source marks an error, which matches the two cases that ReplyError reads.
				if ((_replyError != null) || (_value is ReplyError))
				{
					return true;
				}
				return false;
			}
		}

		public bool HasChildren
		{
			get
			{
				if (_dataPoints != null)
				{
					return true;
				}
				return false;
			}
		}

		public DataPointsCollection DataPoints
		{
			get {return _dataPoints;}
		}

		public override string ToString()
		{
			// The value is shown only when no error is set; otherwise the error's text is used,
			// or empty text when neither is set.
			if (_value != null && _replyError == null)
			{
				return _value.ToString();
			}
			else
			{
				return _replyError != null ? _replyError.ToString() : String.Empty;
			}
		}

		ReplyError _replyError;
		Object _value;
		DateTime _time;
		long _sequence;
		DataPointsCollection _dataPoints;
	}
} // namespace Talrotro.Api
