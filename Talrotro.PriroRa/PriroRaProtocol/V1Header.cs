/*
 * Writes a version-1 packet in full: the fixed V1 prolog, then every message option, then the
 * tails. Reading covers only the fixed prolog, through V1Message.
 */
using System;

using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.PriroRaProtocol
{
    public class V1Header : V1Message
	{
        #region Creation
        public V1Header()
		{
		}
        #endregion        

        #region Serialization
        /// <summary>
        /// Overrides the single-argument V1 overload, not the two-argument one in Message.
        /// </summary>
        public override void Serialize(NetworkOrderWriter writer)
        {
            base.Serialize(writer);
            
            //write options
            if( this.MessageOptions != null )
            for( int x = 0; x < this.MessageOptions.Length; ++x )
            {
                // Each option is written as an Int16 type, an Int16 length, then its raw bytes.
                writer.Write((Int16)this.MessageOptions[x].OptionType);
                writer.Write((Int16)this.MessageOptions[x].OptionLength);
                writer.Write(this.MessageOptions[x].OptionData);
            }
            // The Tails getter never returns null, so this always runs. Reading the property
            // creates an empty collection when none exists.
            if( this.Tails != null )
            {
                this.Tails.Serialize(writer);
            }

			writer.Flush();
		}
        #endregion
		
        #region Deserialization
        /// <summary>
        /// Only the fixed V1 fields are read. Options and tails are left in the stream.
        /// </summary>
        public override void Deserialize(HostOrderReader reader)
		{
			base.Deserialize(reader);
		}
        #endregion
	}
}
