/*
 * Lets TypeDescriptor-based tools turn an ExtendedDate into a string or an InstanceDescriptor, and
 * turn a string back into an ExtendedDate through ExtendedDate.Parse. ExtendedDate is linked to
 * this converter by its TypeConverter attribute. Designer round trips go through the string
 * constructor, so any text produced here must parse back.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;

namespace Talrotro.Api.DataTypes
{
    internal sealed class ExtendedDateTypeConverter : TypeConverter
    {
        /// <summary/>
        /// <param name="context">ITypeDescriptorContext</param>
        /// <param name="destinationType">Type</param>
        /// <returns>True if capable, otherwise false.</returns>
        public override bool CanConvertTo( ITypeDescriptorContext context, Type destinationType )
        {
            // The base converter already handles string; this adds InstanceDescriptor so code
            // serializers can emit a constructor call.
            if( destinationType == typeof( InstanceDescriptor ) )
            {
                return true;
            }

            return base.CanConvertTo( context, destinationType );
        }

        /// <summary/>
        public override object ConvertTo( ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType )
        {
            if( value is ExtendedDate )
            {
                if( destinationType == typeof( string ) )
                {
                    ExtendedDate ed = (ExtendedDate)value;
                    // When IsExtended is false, Offset is null and the value is not Today, so
                    // Anchor is non-null here. It is formatted with the current culture's short
                    // date pattern.
                    if( false == ed.IsExtended )
                    {
                        return ed.Anchor.Date.ToShortDateString();
                    }
                    return ed.ToString();
                }

                if( destinationType == typeof( InstanceDescriptor ) )
                {
                    ConstructorInfo info = typeof( ExtendedDate ).GetConstructor( new Type[] { typeof( string ) } );

                    // InstanceDescriptor serves for serialization/deserialization.
                    ExtendedDate date = (ExtendedDate)value;
                    // Today yields an empty string, which Parse maps back to ExtendedDate.Today;
                    // an offset-only value such as "-1CM" matches the Offset part of the
                    // validation pattern.
                    return new InstanceDescriptor( info, new object[] { date.ToString() } );
                }
            }

            return base.ConvertTo( context, culture, value, destinationType );
        }

        /// <summary/>
        /// <param name="context">ITypeDescriptorContext</param>
        /// <param name="sourceType">Type</param>
        /// <returns>True if capable, otherwise false.</returns>
        public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
        {
            if( sourceType == typeof( string ) )
            {
                return true;
            }

            return base.CanConvertFrom( context, sourceType );
        }

        /// <summary/>
        public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, object value )
        {
            if( value is string )
            {
                // A string that fails both the pattern and DateTime.Parse throws FormatException,
                // and the culture argument is not used.
                return ExtendedDate.Parse( value.ToString() );
            }
            return base.ConvertFrom( context, culture, value );
        }
    }
}
