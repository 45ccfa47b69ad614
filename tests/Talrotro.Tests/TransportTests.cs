using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.Transport;
using Talrotro.PriroRa.Util;
using Xunit;

namespace Talrotro.Tests
{
	internal static class EchoCodes
	{
		public const int Echo = 4711;
	}

	/// <summary>A request whose body is ASCII text.</summary>
	public class EchoRequest : ClientRequest
	{
		public string Text;

		protected EchoRequest() { }

		public EchoRequest(uint id, string text) : base(id, EchoCodes.Echo) { Text = text; }

		public override void SerializeMessageBody()
		{
			MessageBody.Write(Encoding.ASCII.GetBytes(Text), 0, Text.Length);
		}

		protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
		{
			Text = Encoding.ASCII.GetString(reader.ReadBytes(bodyLen));
		}
	}

	[ServiceCode(EchoCodes.Echo)]
	public class EchoReply : ServerResponse
	{
		public string Text;

		protected EchoReply() { }

		public EchoReply(uint id, string text) : base(id, EchoCodes.Echo) { Text = text; }

		public override void SerializeMessageBody()
		{
			MessageBody.Write(Encoding.ASCII.GetBytes(Text), 0, Text.Length);
		}

		protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
		{
			Text = Encoding.ASCII.GetString(reader.ReadBytes(bodyLen));
		}
	}

	/// <summary>A version 1 request with an XML-ish text body padded to words.</summary>
	public class V1TextRequest : V1ClientRequest
	{
		public string Text;

		protected V1TextRequest() : base(0, EchoCodes.Echo) { }

		public V1TextRequest(uint id, string text) : base(id, EchoCodes.Echo)
		{
			Text = text;
			PacketType = PacketTypeCode.SubscriptionRequest;
		}

		public override void SerializeMessageBody()
		{
			_msgBodyWriter = new NetworkOrderWriter(MessageBody, false);
			_msgBodyWriter.Write(Encoding.ASCII.GetBytes(Text));
			_msgBodyWriter.Flush();
			AlignMessageBodyToWords();
		}

		protected override void DeserializeMessageBody(HostOrderReader reader, int bodyLen)
		{
			Text = Encoding.ASCII.GetString(reader.ReadBytes(bodyLen));
		}
	}

	public class TransportTests
	{
		private static TcpAcceptor StartEchoServer(out int port)
		{
			var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			probe.Start();
			port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			var acceptor = new TcpAcceptor(port, typeof(BBServerConnection));
			acceptor.NewConnection = conn =>
			{
				var server = (BBServerConnection)conn;
				server.RegisterMessageType(EchoCodes.Echo, typeof(EchoRequest));
				server.MessageReady = (msg, state) =>
				{
					var req = (EchoRequest)msg;
					server.SendBBmessage(new EchoReply(req.CorrelationID, req.Text.ToUpperInvariant()));
				};
			};
			acceptor.Start();
			return acceptor;
		}

		[Fact]
		public void ClientHandshakesWithServerAndGetsRepliesAsyncAndSync()
		{
			int port;
			var acceptor = StartEchoServer(out port);
			var client = new SlidingWindowConnection("127.0.0.1", port, true, null, 10);
			SlidingWindowConnection second = null;
			try
			{
				client.RegisterMessageType(typeof(EchoReply));
				var got = new ManualResetEvent(false);
				EchoReply async = null;
				client.MessageReady = msg => { async = msg as EchoReply; got.Set(); };

				Assert.True(client.Connect(5000));
				Assert.True(client.Connected);
				Assert.Equal(ConnectAcceptMessage.CurrentBBCommVersion, client.BBCommVersion);

				client.SendBBmessage(new EchoRequest(17, "hello"));
				Assert.True(got.WaitOne(5000));
				Assert.Equal(17u, async.CorrelationID);
				Assert.Equal("HELLO", async.Text);

				// A synchronous send is woken by its reply even with a handler attached.
				var reply = (EchoReply)client.SynchronousSendBBmessage(new EchoRequest(99, "sync"), 5000);
				Assert.NotNull(reply);
				Assert.Equal(99u, reply.CorrelationID);
				Assert.Equal("SYNC", reply.Text);

				// Closing a session sends its last message and frees its id.
				client.CreateSession(5).Close(new EchoRequest(0, "bye"));
				client.CreateSession(5);

				// The plain Connect waits for the handshake too.
				second = new SlidingWindowConnection("127.0.0.1", port, true, null, 10);
				Assert.True(second.Connect());
			}
			finally
			{
				if (second != null) second.Close();
				client.Close();
				acceptor.Stop();
			}
		}

		/// <summary>A packet as the state machine hands it on: in a stream whose buffer is visible.</summary>
		private static MemoryStream Packet(MemoryStream written)
		{
			var packet = new MemoryStream();
			written.WriteTo(packet);
			return packet;
		}

		[Fact]
		public void LegacyFramingRoundTripsBodyAndTailsAndCanBeWrittenTwice()
		{
			var writer = new MessageWriter(true, false);
			var req = new EchoRequest(5, "abc");
			var first = new MemoryStream();
			writer.WriteMessage(first, req);
			var second = new MemoryStream();
			writer.WriteMessage(second, req);
			Assert.Equal(first.ToArray(), second.ToArray());

			var reader = new MessageReader();
			reader.MessageFactory.RegisterMessageType(EchoCodes.Echo, typeof(EchoRequest));
			var read = (EchoRequest)reader.ReadMessage(Packet(first));
			Assert.Equal(PacketTypeCode.ClientRequest, read.PacketType);
			Assert.Equal(5u, read.CorrelationID);
			Assert.Equal(first.Length, read.PacketLength);
			Assert.Equal("abc", read.Text);
			Assert.Contains(read.Tails.Cast<Tail>(), t => t is UserNumberTail);
			Assert.Contains(read.Tails.Cast<Tail>(), t => t is NodeTail);
			Assert.Contains(read.Tails.Cast<Tail>(), t => t is GenericTail && ((GenericTail)t).TailType == 15);

			// An unknown service code still gives a message.
			Assert.IsType<GenericMessage>(new MessageReader().ReadMessage(Packet(first)));
		}

		[Fact]
		public void V1FramingRoundTripsThroughTheStateMachineInPieces()
		{
			var writer = new MessageWriter(true, false);
			var stream = new MemoryStream();
			writer.WriteV1Message(stream, new V1TextRequest(8, "<a>x</a>!"));
			var bytes = stream.ToArray();
			Assert.Equal(1, bytes[0]);
			Assert.Equal(0, bytes.Length % 4);

			Message got = null;
			var machine = new BBStateMachine(null);
			machine.RegisterMessageType(EchoCodes.Echo, typeof(V1TextRequest));
			machine.MessageReady = (msg, state) => got = msg;
			Assert.True(machine.ConsumeData(bytes, 0, 5));
			Assert.Null(got);
			Assert.True(machine.ConsumeData(bytes, 5, bytes.Length));

			var read = Assert.IsType<V1TextRequest>(got);
			Assert.Equal(8u, read.CorrelationID);
			Assert.Equal("<a>x</a>!", read.Text);
			Assert.Contains(read.Tails.Cast<Tail>(), t => t is NodeTail);
			Assert.Contains(read.Tails.Cast<Tail>(), t => t is GenericTail && ((GenericTail)t).TailType == UserNumberTail.OPTION_TAIL_TYPE);
		}

		[Theory]
		[InlineData(962, 10)]
		[InlineData(5, 24)]
		public void StateMachineRejectsBadLengthOrType(int type, int length)
		{
			var header = new MemoryStream();
			var w = new NetworkOrderWriter(header, false);
			w.Write(type);
			w.Write(length);
			w.Flush();
			Exception error = null;
			var machine = new BBStateMachine(null);
			machine.Error = ex => error = ex;
			Assert.False(machine.ConsumeData(header.ToArray(), 0, 8));
			Assert.NotNull(error);
		}
	}
}
