// Stand-in for the login, game and billing server: listens on 127.0.0.1 at the given port and
// answers the client's requests, does the server side of SRP-6 (Cryptography) and, once the
// client has entered the game server, reads and writes encrypted headers. Billing answers unpaid:
// an order gets an id and its payment is refused.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using Cryptography;
using sg;
using N = System.Numerics.BigInteger;

public class GameServer
{
	private const string SAND_HASH_KEY = "SAND_HASH_KEY_PLACEHOLDER";
	private const string VERSION = "100";
	private const string UPGRADE_URL = "http://127.0.0.1/download";
	/// <summary>Prices by goods id.</summary>
	private static readonly Dictionary<string, string> CATALOG = new Dictionary<string, string> { { "remove_ads", "6.00" } };
	/// <summary>Billing takes payments; set by tests only.</summary>
	public static bool paid_;

	private readonly int port_;
	private TcpListener listener_;
	private readonly List<TcpClient> clients_ = new List<TcpClient>();
	/// <summary>Opcodes of the requests received, in order.</summary>
	public readonly List<int> received_ = new List<int>();
	/// <summary>Session keys by player id; they outlive Stop, as a database would.</summary>
	public readonly Dictionary<long, byte[]> sessions_ = new Dictionary<long, byte[]>();
	private int orders_;

	public GameServer(int port)
	{
		port_ = port;
	}

	public void Start()
	{
		listener_ = new TcpListener(IPAddress.Loopback, port_);
		listener_.Start();
		TcpListener listener = listener_;
		Background(() =>
		{
			try
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					lock (clients_)
					{
						clients_.Add(client);
					}
					Background(() => Serve(client.GetStream()));
				}
			}
			catch (SocketException)
			{
			}
		});
	}

	public void Stop()
	{
		listener_.Stop();
		lock (clients_)
		{
			clients_.ForEach(c => c.Close());
			clients_.Clear();
		}
	}

	private static void Background(ThreadStart run)
	{
		Thread t = new Thread(run);
		t.IsBackground = true;
		t.Start();
	}

	/// <summary>One connection: a request, its answer, in turn.</summary>
	private void Serve(NetworkStream stream)
	{
		PacketCrypt crypt = null;
		string account = null;
		N v = 0, b = 0, B = 0, salt = 0;
		long player = 0;
		try
		{
			while (true)
			{
				Packet pak = Packet.Read(stream, h => crypt?.Decrypt(h, 0, 4));
				lock (received_)
				{
					received_.Add(pak.opcode_);
				}
				JsonElement m = JsonDocument.Parse(pak.body_).RootElement;
				object answer = new object();
				switch (pak.opcode_)
				{
				case NetSender.CHECK_VERSION:
					bool current = m.GetProperty("version").GetString() == VERSION;
					answer = new LS2C_Channel_And_Version_Res { errorCode = current ? 10000 : 10037, isEnforceUpgrade = !current, versionDownload = UPGRADE_URL };
					break;
				case NetSender.VERIFY_SESSION:
					answer = new LS2C_Verify_Session_Res { errorCode = 10000, cuid = 10001 };
					break;
				case NetSender.LOGIN_CHALLENGE:
					// The client's password rule: MD5 of the device id, the key and id characters 1-3.
					account = m.GetProperty("account").GetString();
					string udid = m.GetProperty("deviceUniqueId").GetString();
					string password = HashUtilities.CalculateMD5Hash(udid + SAND_HASH_KEY + udid.Substring(1, 3));
					salt = new N(RandomNumberGenerator.GetBytes(16), true, true);
					v = N.ModPow(SecureRemotePassword.G_, SecureRemotePassword.X(account.ToUpper(), password, salt), SecureRemotePassword.N_);
					b = new N(RandomNumberGenerator.GetBytes(32), true, true);
					B = (SecureRemotePassword.K_ * v + N.ModPow(SecureRemotePassword.G_, b, SecureRemotePassword.N_)) % SecureRemotePassword.N_;
					answer = new LS2C_Login_Challenge_Res { errorCode = 10000, b = B.ToByteArray(true, true), salt = salt.ToByteArray(true, true) };
					break;
				case NetSender.LOGIN_PROOF:
					N A = new N(m.GetProperty("a").GetBytesFromBase64(), true, true);
					N M = new N(m.GetProperty("m1").GetBytesFromBase64(), true, true);
					N u = SecureRemotePassword.Hash(A, B);
					N S = N.ModPow(A * N.ModPow(v, u, SecureRemotePassword.N_), b, SecureRemotePassword.N_);
					if (M != SecureRemotePassword.Hash(A, B, S))
					{
						answer = new LS2C_Login_Proof_Res { errorCode = 10052 };
						break;
					}
					player = long.Parse(account);
					sessions_[player] = S.ToByteArray(true, true);
					LS2C_Login_Proof_Res proof = new LS2C_Login_Proof_Res { errorCode = 10000, m2 = SecureRemotePassword.Hash(A, M, S).ToByteArray(true, true), accountID = player, playerAvatar = 1, playerDegree = 1, playerName = "Player" + player };
					proof.gameServers.Add(new LS2C_Login_Proof_Res.LoginGameServer { serverId = 1 });
					answer = proof;
					break;
				case NetSender.CONFIRM_SERVER:
					answer = new LS2C_Confirm_Server_Res { errorCode = 10000 };
					break;
				case NetSender.ENTER_GAME_SERVER:
				case NetSender.RECONNECT:
					player = m.GetProperty("playerId").GetInt64();
					answer = new GS2C_Enter_Game_Res { goodsPrices = CATALOG };
					break;
				case NetSender.PAY_ADD_ORDER:
					answer = new GS2C_Pay_Add_Order_Res { orderId = "order" + Interlocked.Increment(ref orders_), paid = paid_ };
					break;
				case NetSender.PAY_IS_BUY:
					answer = new GS2C_Pay_Is_Buy_Res { isBuy = paid_ };
					break;
				}
				byte[] frame = Packet.Frame(pak.opcode_, answer);
				crypt?.Encrypt(frame, 0, 4);
				stream.Write(frame);
				if (pak.opcode_ == NetSender.ENTER_GAME_SERVER || pak.opcode_ == NetSender.RECONNECT)
				{
					crypt ??= new PacketCrypt(sessions_[player], true);
				}
			}
		}
		catch (IOException)
		{
		}
		catch (System.ObjectDisposedException)
		{
		}
	}
}
