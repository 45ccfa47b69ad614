using System;
using System.Collections;
using Talrotro.PriroRa.Util;
using Talrotro.PriroRa.PriroRaProtocol;


namespace Talrotro.PriroRa.BBCommProtocol
{
	/// <summary>
	/// This class contains methods used to generated specific messages based on packet parameters.
	/// This class is to be used by the BBCommSockets class.
	/// </summary>
    public class MessageFactory
	{
		private Hashtable serviceMessageRegistry;
        
		public MessageFactory()
		{
			// Synchronized because registration and lookup can run on different threads.
			serviceMessageRegistry = Hashtable.Synchronized( new Hashtable() );
		}

		/// <summary>
		/// Services can register their own Messages which will be returned from this factory.
		/// </summary>
		/// <param name="serviceCode">A service code</param>
		/// <param name="messageType">A System.Type set to a class of type IMessageFactory or Message.
		/// Specifying a type that is not a Message or IMessageFactory will result in
		/// a thrown ArgumentException.</param>
		public void RegisterMessageType( int serviceCode, Type messageType )
		{
      if (messageType == null)
      {
          throw new ArgumentNullException("messageType");
      }

			// Either a Message subclass or an IMessageFactory is accepted; anything else would
			// only be discovered later, when CreateMessageFromServiceCode returns null.
			if( !typeof( Message ).IsAssignableFrom( messageType ) && !typeof( IMessageFactory ).IsAssignableFrom( messageType ) )
			{
				throw new ArgumentException( "Registered message types must be descendant classes of " +
					"Talrotro.BBComm.Messaging.Message" );
			}

			// A second registration for the same code replaces the first.
			serviceMessageRegistry[ serviceCode ] = messageType;
		}

		public Message CreateMessageFromServiceCode( int serviceCode, HostOrderReader reader )
		{
			Object o = serviceMessageRegistry[ serviceCode ];
			// An unregistered service code yields null, not an exception, so callers must check.
			if( o == null ) return null;

			Type registeredType = ( Type ) o;
			// Passing true allows non-public parameterless constructors, which most message types
			// here use.
			Object obj = Activator.CreateInstance( registeredType, true );	// non-public possible

			// A Message is returned empty; the reader is not used, so the caller must deserialize
			// it.
			if( obj is Message)
				return ( Message ) obj;
			
			// A factory type gets the reader so it can choose a concrete message from the packet
			// contents.
			if( obj is IMessageFactory)
				return ( ( IMessageFactory ) obj ).CreateMessage( serviceCode, reader );

			return null;
		}
	}
}
