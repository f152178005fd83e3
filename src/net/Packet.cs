using System;
using System.IO;
using System.Text.Json;

/// <summary>One frame: a 4-byte header (body size, opcode; both 2 bytes, big-endian), then the
/// body, the message as JSON.</summary>
public class Packet
{
	private static readonly JsonSerializerOptions JSON = new JsonSerializerOptions { IncludeFields = true };

	public int opcode_;
	public byte[] body_;
	/// <summary>The decoded message.</summary>
	public object m_object;

	public static byte[] Frame(int opcode, object message)
	{
		byte[] body = JsonSerializer.SerializeToUtf8Bytes(message, JSON);
		byte[] frame = new byte[4 + body.Length];
		frame[0] = (byte)(body.Length >> 8);
		frame[1] = (byte)body.Length;
		frame[2] = (byte)(opcode >> 8);
		frame[3] = (byte)opcode;
		body.CopyTo(frame, 4);
		return frame;
	}

	/// <summary>Reads one frame; decrypt gets the header before it is read.</summary>
	public static Packet Read(Stream stream, Action<byte[]> decrypt)
	{
		byte[] head = new byte[4];
		stream.ReadExactly(head);
		decrypt(head);
		Packet pak = new Packet();
		pak.opcode_ = head[2] << 8 | head[3];
		pak.body_ = new byte[head[0] << 8 | head[1]];
		stream.ReadExactly(pak.body_);
		return pak;
	}

	public Packet Decode<T>()
	{
		m_object = JsonSerializer.Deserialize<T>(body_, JSON);
		return this;
	}
}
