using System;
using System.IO;
using System.Text;
using Talrotro.Api.DataTypes;
using Talrotro.PriroRa.BBCommProtocol;
using Talrotro.PriroRa.DataServices;
using Talrotro.PriroRa.DataServices.MetaData;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Enums;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Factory;
using Talrotro.PriroRa.DataServices.Replies.HeaderReplies.Wire;
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.Util;
using Xunit;

namespace Talrotro.Tests
{
	/// <summary>
	/// Requests written by the client's writer and replies as the agent would send them, read
	/// back through MessageReader with the reply types registered.
	/// </summary>
	public class DataServicesTests
	{
		internal static Field F(int id, string mnemonic)
		{
			return new Field(id, mnemonic, "Pricing", true, true, true, true, false, false, false, false, false, false, false, false, 2, 4094, mnemonic, "");
		}

		/// <summary>The bytes of a message as the given side writes them.</summary>
		internal static MemoryStream Write(Message msg, bool client)
		{
			var stream = new MemoryStream();
			new MessageWriter(client, true).WriteMessage(stream, msg);
			return stream;
		}

		internal static Message Read(MemoryStream written, params Type[] replyTypes)
		{
			var reader = new MessageReader();
			foreach (var type in replyTypes)
			{
				var code = (ServiceCodeAttribute)Attribute.GetCustomAttribute(type, typeof(ServiceCodeAttribute), true);
				reader.MessageFactory.RegisterMessageType(code.Code, type);
			}
			var packet = new MemoryStream();
			written.WriteTo(packet);
			return reader.ReadMessage(packet);
		}

		/// <summary>A reply with the given body, in network byte order.</summary>
		internal static MemoryStream Reply(uint correlationId, int serviceCode, Action<NetworkOrderWriter> body)
		{
			var reply = new ServerResponse(correlationId, serviceCode);
			var writer = new NetworkOrderWriter(reply.MessageBody, false);
			body(writer);
			writer.Flush();
			return Write(reply, false);
		}

		internal static HostOrderReader Body(Message msg)
		{
			msg.MessageBody.Position = 0;
			return new HostOrderReader(msg.MessageBody);
		}

		internal static string CString(HostOrderReader reader)
		{
			var sb = new StringBuilder();
			for (byte b = reader.ReadByte(); b != 0; b = reader.ReadByte())
				sb.Append((char)b);
			return sb.ToString();
		}

		internal static void WriteDouble(NetworkOrderWriter writer, double value)
		{
			var bytes = BitConverter.GetBytes(value);
			Array.Reverse(bytes);
			writer.Write(bytes);
		}

		[Fact]
		public void StaticRequestAndReplyRoundTrip()
		{
			var request = new StaticRequestMessage(11, 0x0100007F, new[] { new Security("IBM US Equity"), new Security("VOD LN Equity") },
				new[] { F(0x1004, "PX_LAST"), F(0x1001, "NAME") }, new[] { F(0x100A, "BEST_FPERIOD_OVERRIDE") }, new[] { "1FY" });
			var sent = Read(Write(request, true));
			Assert.Equal(PacketTypeCode.ClientRequest, sent.PacketType);
			Assert.Equal(37, sent.PacketServiceCode);
			var body = Body(sent);
			Assert.Equal(0x0100007F, body.ReadInt32());
			Assert.Equal(2, body.ReadInt32());
			Assert.Equal("IBM US Equity", CString(body));
			Assert.Equal("VOD LN Equity", CString(body));
			body.ReadInt32Array(2);
			Assert.Equal(2, body.ReadInt32());
			Assert.Equal(new[] { 0x1004, 0x1001 }, body.ReadInt32Array(2));
			Assert.Equal(1, body.ReadInt32());
			Assert.Equal(0x100A, body.ReadInt32());
			Assert.Equal("1FY", CString(body));

			var reply = (StaticReplyMessage)Read(Reply(11, 37, w =>
			{
				w.Write(2);
				w.Write(2);
				w.Write(Encoding.ASCII.GetBytes("101.5\0IBM\0" + "2.25\0VODAFONE\0"));
			}), typeof(StaticReplyMessage));
			Assert.Equal(11u, reply.CorrelationID);
			Assert.Equal("101.5", reply.FieldValues[0, 0]);
			Assert.Equal("VODAFONE", reply.FieldValues[1, 1]);
		}

		[Fact]
		public void HistoryRequestAsksForCompressionAndTheCompressedReplyDecodes()
		{
			var request = new HistoryRequestMessage(12, 1, new[] { new Security("IBM US Equity") }, new[] { F(0x1004, "PX_LAST") },
				new[] { 0 }, new DateTime(2024, 1, 2), new DateTime(2024, 1, 3), 100);
			var body = Body(Read(Write(request, true)));
			body.ReadInt32();
			Assert.Equal(1, body.ReadInt32());
			Assert.Equal(100, body.ReadInt32());
			int compression = body.ReadInt32();

			var points = new MemoryStream();
			var pw = new NetworkOrderWriter(points, false);
			foreach (var day in new[] { 20240102, 20240103 })
			{
				pw.Write(day);
				pw.Write(0);
				WriteDouble(pw, day % 100 + 0.5);
			}
			pw.Flush();
			byte[] compressed = Talrotro.Stubs.CommAgent.Zlib.Compress(points.GetBuffer(), (int)points.Length);

			var reply = (HistoryReplyMessage)Read(Reply(12, 95, w =>
			{
				w.Write(2);
				w.Write(compression);
				w.Write(1);
				w.Write(1);
				w.Write(0);
				w.Write(0);
				w.Write(2);
				w.Write(compressed);
			}), typeof(HistoryReplyMessage));
			var series = reply.HistoryFields[0, 0];
			Assert.Equal(2, series.Length);
			Assert.Equal(new DateTime(2024, 1, 3), series[1].Date);
			Assert.Equal(3.5, series[1].DoubleValue);
		}

		[Fact]
		public void CompressedBodyThatFailsItsChecksumIsRejected()
		{
			byte[] compressed = Talrotro.Stubs.CommAgent.Zlib.Compress(new byte[] { 1, 2, 3, 4 }, 4);
			compressed[compressed.Length - 1] ^= 1;
			Assert.Throws<InvalidDataException>(() => new CDEHelper(4).GetDecompressedStream(new MemoryStream(compressed), compressed.Length));
		}

		[Fact]
		public void SubscriptionReplyAndTicksDecode()
		{
			var request = new SubscriptionRequestMessage(13, 1, new[] { new Security("IBM US Equity") });
			var sent = Read(Write(request, true));
			Assert.Equal(49, sent.PacketServiceCode);

			var reply = (SubscriptionReplyMessage)Read(Reply(13, 49, w =>
			{
				w.Write(1);
				w.Write(777);
				w.Write(new byte[12]);
				w.Write(0);
			}), typeof(SubscriptionReplyMessage));
			Assert.Equal(new[] { 777 }, reply.MonitorIDs);

			var ticks = (SubscriptionTickDataReplyMessage)Read(Reply(0, 4, w =>
			{
				w.Write(1);
				w.Write(777);
				w.Write(new byte[] { 0x42, 0x64, 0x00, 0x00 }); // 100.0 in the tick value format
				w.Write(300);
				w.Write(new byte[] { 0, 0, (byte)TickType.bTickTRADE, 0 });
				w.Write(36000);
			}), typeof(SubscriptionTickDataReplyMessage));
			var tick = Assert.IsType<ClassicTick>(Assert.Single(ticks.Ticks));
			Assert.Equal(777, tick.MonitorID);
			Assert.Equal(TickType.bTickTRADE, tick.TickType);
			Assert.Equal(100.0, tick.TickValues.Trade.Price);
			Assert.Equal(300, tick.TickValues.Trade.Size);
		}

		[Fact]
		public void HeaderReplyDecodesThroughTheVersionFactory()
		{
			var request = new HeaderRequestMessage(14, 1, new[] { new Security("IBM US Equity") });
			Assert.Equal(87, Read(Write(request, true)).PacketServiceCode);

			var reply = (HeaderReplyMessage)Read(Reply(14, 87, w =>
			{
				w.Write(1);
				w.Write((int)eREPLY_XHEADERX_STATUSES.REPLY_XHEADERX_STATUS_OK);
				w.Write(1);
				w.Write(new byte[12]);
				w.Write(1.0f);
				w.Write(0);
				w.Write(Encoding.ASCII.GetBytes("IBM US Equity".PadRight(32, '\0')));
				w.Write(101.0f);
				w.Write(new byte[256 - 12 - 4 - 4 - 32 - 4]);
			}), typeof(HeaderReplyMessage));
			var header = Assert.Single(reply.RawReplies);
			Assert.Equal(eREPLY_XHEADERX_STATUSES.REPLY_XHEADERX_STATUS_OK, header.Status);
			Assert.Equal(101.0, header.Price_open);
			Assert.StartsWith("IBM US Equity", Encoding.ASCII.GetString(header.Sec_key));
		}

		[Theory]
		[InlineData(1, typeof(ReplyHeaderRawOld))]
		[InlineData(2, typeof(ReplyHeaderRawV5))]
		[InlineData(13, typeof(ReplyHeaderRawV5))]
		[InlineData(14, typeof(ReplyHeaderRawV6))]
		public void HeaderVersionPicksTheWireLayout(int version, Type layout)
		{
			Assert.IsType(layout, HeaderReplyFactory.GetHeader(version, eREPLY_XHEADERX_STATUSES.REPLY_XHEADERX_STATUS_OK));
		}

		[Theory]
		[InlineData(new byte[] { 0x42, 0x64, 0x00, 0x00 }, 100.0)]
		[InlineData(new byte[] { 0xC1, 0x18, 0x00, 0x00 }, -1.5)]
		[InlineData(new byte[] { 0x40, 0x80, 0x00, 0x00 }, 0.5)]
		[InlineData(new byte[] { 0, 0, 0, 0 }, 0.0)]
		public void TickValuesAreBase16Floats(byte[] wire, double value)
		{
			Assert.Equal(value, FloatConv.bRound6(FloatConv.r4ieeeIntel(wire)));
		}
	}
}
