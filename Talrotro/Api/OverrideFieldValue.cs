using System;
using System.Globalization;
using System.ComponentModel;
using System.Reflection;
using System.Xml;
using System.ComponentModel.Design.Serialization;

using Talrotro.Api.DataTypes;

namespace Talrotro.Api
{
	/// <summary>
	/// This class allows for TypeConverter attribute instantiation with a parameter of another type
	/// </summary>
	internal sealed class OverrideFieldValueTypeConverter : TypeConverter
	{
		/// <summary>
		/// Overrides the base TypeConverter.CanConvertTo method,
		/// and will provide information to InstanceDescriptor.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="destinationType"></param>
		/// <returns></returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// Returning true for InstanceDescriptor lets designers emit code that rebuilds an
			// override through its constructor.
			if(destinationType == typeof(InstanceDescriptor)) 
			{
				return true;
			}

			return base.CanConvertTo(context, destinationType);
		}


		/// <summary>
		/// Overrides the base TypeConverter.ConvertTo method
		/// </summary>
		/// <param name="context"></param>
		/// <param name="culture"></param>
		/// <param name="value"></param>
		/// <param name="destinationType"></param>
		/// <returns></returns>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			OverrideFieldValue overrideFieldValue = value as OverrideFieldValue;

			// ReferenceEquals skips the overloaded == operator, so a plain reference test decides
			// whether the value is an override.
			if (!Object.ReferenceEquals(overrideFieldValue, null))
			{
				if(destinationType == typeof(string))
				{
					// Only the mnemonic is shown, the same text as ToString. The override value is
					// not part of the string.
					return ((OverrideFieldValue) value).Field.Mnemonic;
				}

				if(destinationType == typeof(InstanceDescriptor)) 
				{	
					// The lookup must match the (Field, String) constructor exactly. If that
					// signature changes, ci is null and designers cannot recreate the object.
					ConstructorInfo ci = typeof(OverrideFieldValue).GetConstructor( new Type[] { typeof(Talrotro.Api.DataTypes.Field), typeof(String) });	
					OverrideFieldValue fieldValue = (OverrideFieldValue) value;

					return new InstanceDescriptor(ci, new object[] { fieldValue.Field, fieldValue.Value });
				}
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	/// <summary>
	///  Represents a single field override specification for a Request.
	/// </summary>
	[TypeConverter(typeof(OverrideFieldValueTypeConverter))]
	public class OverrideFieldValue 
	{
		/// <summary>
		/// Constructs a new override specification for a single field and an override value.
		/// </summary>
		/// <param name="field">The field specification for the field to override.</param>
		/// <param name="val">The value to override the field with.</param>
		public OverrideFieldValue(Talrotro.Api.DataTypes.Field field, String val) 
		{
			_field = field;
			Value = val;		
		}

		/// <summary>
		/// Constructs a new single override specification.
		/// </summary>
		/// <param name="field">The field to use for the override.</param>
		public OverrideFieldValue(Talrotro.Api.DataTypes.Field field) 
		{
			_field = field;
			// An empty string keeps Value non-null, which GetHashCode and Equals rely on.
			Value = "";
		}

		/// <summary>
		/// Gets the field Ref for this override.
		/// </summary>
		[TypeConverter(typeof(ExpandableObjectConverter))] 
		public Talrotro.Api.DataTypes.Field Field 
		{
			get {return _field;}
		}

		/// <summary>
		/// Gets or sets the value of this override.
		/// </summary>
		public String Value 
		{
			get {return _value;}
			set {_value = value;}
		}

		/// <summary>
		/// Gets a string representation of this override.
		/// </summary>
		/// <returns> A string representation of this override.</returns>
		public override string ToString() 
		{
			return Field.Mnemonic;
		}

		/// <summary>
		/// Serializes this FieldValue to the XML writer
		/// </summary>
		/// <param name="writer">The XML writer to write to</param>
		public void SerializeToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("Override");
			writer.WriteAttributeString("field", Field.Mnemonic);
			writer.WriteAttributeString("value", Value);
			writer.WriteEndElement();
		}
		/// <summary>
		/// Gets the hash code for the object.
		/// </summary>
		/// <returns>
		/// A 32-bit signed integer that is the hash code for the object.
		/// </returns>
		public override int GetHashCode() 
		{
			// The Value setter accepts null, and a null value makes this throw
			// NullReferenceException.
			return _value.GetHashCode() ^ _field.Mnemonic.GetHashCode() ^ _field.FieldReference.GetHashCode();
		}


		/// <summary>
		/// Indicates whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="obj">The other object.</param>
		/// <returns>True, if this object equals obj.</returns>
		public override bool Equals(object obj) 
		{
			OverrideFieldValue fieldVal = obj as OverrideFieldValue;
			// This goes through the overloaded == operator. Because that operator uses
			// Object.Equals, a null check cannot recurse back into this method.
			if (fieldVal == null)
			{
				return false;
			}

			if(_value != fieldVal.Value || _field.FieldReference != fieldVal.Field.FieldReference || _field.Mnemonic.Length != fieldVal.Field.Mnemonic.Length)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Indicates whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="fieldVal">The other object.</param>
		/// <returns>True, if this object equals obj.</returns>
		public bool Equals(OverrideFieldValue fieldVal) 
		{
			if (fieldVal == null)
			{
				return false;
			}

			if(_value != fieldVal.Value || _field.FieldReference != fieldVal.Field.FieldReference || _field.Mnemonic.Length != fieldVal.Field.Mnemonic.Length)
			{
				return false;
			}

			return true;
		}

		#region Operator Definitions

		/// <summary>
		/// Determines whether two OverrideFieldValues are equal.
		/// </summary>
        /// The first OverrideFieldValue to compare.
        /// The second OverrideFieldValue to compare.
		/// true if a1 and a2 are equal; otherwise, false.
		public static bool operator == (OverrideFieldValue a1, OverrideFieldValue a2)
		{
			// Static Object.Equals returns true for two nulls or the same reference, false when
			// only one is null, and otherwise calls a1.Equals(a2). Writing a1 == a2 here would
			// call this operator again and never return.
			return	Object.Equals(a1, a2);
		}

		/// <summary>
		/// Determines whether two OverrideFieldValues are not equal.
		/// </summary>
		/// The first override to compare.
		/// The second override to compare.
		/// true if a1 and a2 are not equal;otherwise, false.
		public static bool operator != (OverrideFieldValue a1, OverrideFieldValue a2)
		{
			// Inequality is defined through == so the two operators always agree.
			return !(a1 == a2);
		}
		#endregion

		#region Local variables

		private Talrotro.Api.DataTypes.Field _field;
		private String	_value = "";

		#endregion  // Local variables
	}
}
