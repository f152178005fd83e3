// Replacement for the Cryptography library the game ships: an SRP-6 client (and the maths the
// server stand-in shares), a BigInteger over System.Numerics, hashing helpers and the header cipher.
// SRP-6 here: the 1024-bit group of RFC 5054 with g = 2, k = 3, H = SHA-1 over the values'
// big-endian bytes; x = H(s, H(I ":" P)), u = H(A, B), M = H(A, B, S), M2 = H(A, M, S).
using System.Security.Cryptography;
using System.Text;
using N = System.Numerics.BigInteger;

namespace Cryptography
{
	/// <summary>An unsigned number read from and written as big-endian bytes.</summary>
	public class BigInteger
	{
		public readonly N value_;

		public BigInteger(byte[] data)
		{
			value_ = new N(data, true, true);
		}

		public BigInteger(N value)
		{
			value_ = value;
		}

		/// <summary>Big-endian, without sign byte or leading zeros.</summary>
		public byte[] getBytes()
		{
			return value_.ToByteArray(true, true);
		}
	}

	public static class HashUtilities
	{
		public static string CalculateMD5Hash(string input)
		{
			return ArrayToString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
		}

		public static byte[] AddZeroFirst(byte[] data)
		{
			byte[] r = new byte[data.Length + 1];
			data.CopyTo(r, 1);
			return r;
		}

		/// <summary>Lowercase hex.</summary>
		public static string ArrayToString(byte[] data)
		{
			return System.Convert.ToHexStringLower(data);
		}
	}

	public class SecureRemotePassword
	{
		public static readonly N N_ = N.Parse("0EEAF0AB9ADB38DD69C33F80AFA8FC5E86072618775FF3C0B9EA2314C9C256576D674DF7496EA81D3383B4813D692C6E0E0D5D8E250B98BE48E495C1D6089DAD15DC7D7B46154D6B6CE8EF4AD69B15D4982559B297BCF1885C529F566660E57EC68EDBC3C05726CC02FD4CBF4976EAA9AFD5138FE8376435B9FC61D2FC0EB06E3", System.Globalization.NumberStyles.HexNumber);
		public static readonly N G_ = 2;
		public static readonly N K_ = 3;

		private readonly string user_;
		private readonly string password_;
		/// <summary>The secret a, random unless set before A is read.</summary>
		public N a_ = new N(RandomNumberGenerator.GetBytes(32), true, true);
		private N? s_;

		public SecureRemotePassword(string username, string password)
		{
			user_ = username;
			password_ = password;
		}

		public BigInteger PublicEphemeralValueB { get; set; }
		public BigInteger Salt { get; set; }
		/// <summary>The server's M2; kept, not checked.</summary>
		public BigInteger ServerProof { get; set; }

		public BigInteger PublicEphemeralValueA
		{
			get { return new BigInteger(N.ModPow(G_, a_, N_)); }
		}

		public BigInteger ClientSessionKeyProof_M
		{
			get { return new BigInteger(Hash(PublicEphemeralValueA.value_, PublicEphemeralValueB.value_, S())); }
		}

		/// <summary>The premaster secret S, used as the session key.</summary>
		public BigInteger SessionKeyRaw
		{
			get { return new BigInteger(S()); }
		}

		private N S()
		{
			if (s_ == null)
			{
				N b = PublicEphemeralValueB.value_;
				N x = X(user_, password_, Salt.value_);
				N u = Hash(PublicEphemeralValueA.value_, b);
				N t = ((b - K_ * N.ModPow(G_, x, N_)) % N_ + N_) % N_;
				s_ = N.ModPow(t, a_ + u * x, N_);
			}
			return s_.Value;
		}

		public static N X(string user, string password, N salt)
		{
			N inner = new N(SHA1.HashData(Encoding.UTF8.GetBytes(user + ":" + password)), true, true);
			return Hash(salt, inner);
		}

		/// <summary>SHA-1 over the values' big-endian bytes, as an unsigned number.</summary>
		public static N Hash(params N[] values)
		{
			using (IncrementalHash h = IncrementalHash.CreateHash(HashAlgorithmName.SHA1))
			{
				foreach (N v in values)
				{
					h.AppendData(v.ToByteArray(true, true));
				}
				return new N(h.GetHashAndReset(), true, true);
			}
		}
	}

	/// <summary>RC4 over the packet headers, one stream each way, keyed by HMAC-SHA1 of the session key.</summary>
	public class PacketCrypt
	{
		private readonly byte[] send_;
		private readonly byte[] receive_;
		private int si_, sj_, ri_, rj_;

		public PacketCrypt(byte[] sessionKey) : this(sessionKey, false)
		{
		}

		/// <summary>The server's side sends with the key the client receives with.</summary>
		public PacketCrypt(byte[] sessionKey, bool server)
		{
			send_ = Schedule(sessionKey, server ? "S2C" : "C2S");
			receive_ = Schedule(sessionKey, server ? "C2S" : "S2C");
		}

		private static byte[] Schedule(byte[] sessionKey, string direction)
		{
			byte[] key = HMACSHA1.HashData(Encoding.ASCII.GetBytes(direction), sessionKey);
			byte[] s = new byte[256];
			for (int i = 0; i < 256; i++)
			{
				s[i] = (byte)i;
			}
			for (int i = 0, j = 0; i < 256; i++)
			{
				j = (j + s[i] + key[i % key.Length]) & 255;
				(s[i], s[j]) = (s[j], s[i]);
			}
			return s;
		}

		private static void Apply(byte[] s, ref int i, ref int j, byte[] data, int start, int count)
		{
			for (int n = start; n < start + count; n++)
			{
				i = (i + 1) & 255;
				j = (j + s[i]) & 255;
				(s[i], s[j]) = (s[j], s[i]);
				data[n] ^= s[(s[i] + s[j]) & 255];
			}
		}

		public void Encrypt(byte[] data, int start, int count)
		{
			Apply(send_, ref si_, ref sj_, data, start, count);
		}

		public void Decrypt(byte[] data, int start, int count)
		{
			Apply(receive_, ref ri_, ref rj_, data, start, count);
		}
	}
}
