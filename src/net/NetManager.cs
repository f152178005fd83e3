/*
 * Connect opens the socket and starts a background reader that fills received_, a concurrent queue
 * and the only state the reader thread and the game thread share. Each FixedUpdate call first acts
 * on a pending reconnect and then takes at most one packet, so a burst of answers is handled over
 * several calls. OnPacket casts the manager to GSNetManager, so only a GSNetManager instance can
 * route answers. Send needs a prior successful Connect; until then, or after Close, it does
 * nothing.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Assets.MonkeyScript;
using Cryptography;
using sg;

/// <summary>The TCP client under GSNetManager: frames go out through OnEncrypt and come in through
/// OnDecrypt on a reading thread; FixedUpdate hands them to OnPacket on the game thread.</summary>
public class NetManager
{
	protected ConnectionState m_state;
	protected bool m_sequencePacket;
	protected int reconnectCount;
	protected float reconnectInterval;
	protected bool isEncryptProtol;
	protected PacketCrypt packetCrypt;
	public byte[] sessionKey;

	private string host_;
	private int port_;
	private TcpClient client_;
	private NetworkStream stream_;
	private bool reconnect_;
	private readonly ConcurrentQueue<Packet> received_ = new ConcurrentQueue<Packet>();

	public void Connect(string host, int port)
	{
		host_ = host;
		port_ = port;
		// A fresh client each attempt; a failure leaves client_ and stream_ untouched and only
		// sets ConnectFailed.
		TcpClient client = new TcpClient();
		try
		{
			client.Connect(host, port);
		}
		catch (SocketException)
		{
			client.Close();
			m_state = ConnectionState.ConnectFailed;
			return;
		}
		client_ = client;
		m_state = ConnectionState.Connected;
		NetworkStream stream = stream_ = client.GetStream();
		// The thread captures this stream, not the stream_ field, so each reader keeps reading its
		// own connection and stops once that stream fails or is disposed.
		Thread reader = new Thread(() => Read(stream));
		reader.IsBackground = true;
		reader.Start();
	}

	/// <summary>Queues each frame read until the connection ends.</summary>
	private void Read(NetworkStream stream)
	{
		try
		{
			while (true)
			{
				received_.Enqueue(Packet.Read(stream, OnDecrypt));
			}
		}
		catch (IOException)
		{
		}
		catch (System.ObjectDisposedException)
		{
		}
	}

	public void Close()
	{
		if (client_ != null)
		{
			client_.Close();
		}
		client_ = null;
		stream_ = null;
		// Packets already read but not yet handled are dropped; m_state is left as it was.
		received_.Clear();
	}

	/// <summary>A lost frame is left to the heartbeat to notice.</summary>
	public void Send(int opcode, object message)
	{
		if (stream_ == null)
		{
			return;
		}
		byte[] frame = Packet.Frame(opcode, message);
		// OnEncrypt changes the frame array in place before it is written; the base version leaves
		// it unchanged.
		OnEncrypt(frame);
		try
		{
			stream_.Write(frame);
		}
		catch (IOException)
		{
		}
	}

	public bool IsValidate()
	{
		return client_ != null;
	}

	/// <summary>
	/// Returning false leaves packets queued until a later call.
	/// </summary>
	public virtual bool BeCanGetNextMessage()
	{
		return true;
	}

	/// <summary>Drops the connection; the next FixedUpdate connects again.</summary>
	protected virtual void ReconnectServer()
	{
		Close();
		m_state = ConnectionState.NotConnect;
		reconnect_ = true;
	}

	protected virtual void ReconnectDoneProc(ConnectionState state)
	{
	}

	public virtual void OnEncrypt(byte[] data)
	{
	}

	public virtual void OnDecrypt(byte[] data)
	{
	}

	public virtual void FixedUpdate()
	{
		if (reconnect_)
		{
			// The flag is cleared before connecting, so a failed attempt is not retried unless
			// ReconnectServer runs again; ReconnectDoneProc receives Connected or ConnectFailed.
			reconnect_ = false;
			Connect(host_, port_);
			ReconnectDoneProc(m_state);
		}
		Packet pak;
		if (BeCanGetNextMessage() && received_.TryDequeue(out pak))
		{
			OnPacket(pak);
		}
	}

	/// <summary>Routes an answer by opcode (the opcode of the request it answers).</summary>
	protected virtual void OnPacket(Packet pak)
	{
		GSNetManager gs = (GSNetManager)this;
		switch (pak.opcode_)
		{
		case NetSender.CHECK_VERSION:
			gs.ReceiveCheckChannelAndVersion(pak.Decode<LS2C_Channel_And_Version_Res>());
			break;
		case NetSender.VERIFY_SESSION:
			gs.ReceiveTh3PlatformVerifySession(pak.Decode<LS2C_Verify_Session_Res>());
			break;
		case NetSender.LOGIN_CHALLENGE:
			gs.ReceiveLoginChallenge(pak.Decode<LS2C_Login_Challenge_Res>());
			break;
		case NetSender.LOGIN_PROOF:
			gs.ReceiveLoginProof(pak.Decode<LS2C_Login_Proof_Res>());
			if (gs.IsUserVerify)
			{
				// The first game server in the list becomes the current one.
				gs.AllGameServers = ((LS2C_Login_Proof_Res)pak.m_object).gameServers;
				gs.CurrGameServer = gs.AllGameServers[0];
				GameDefines.Setting_GameServerID = gs.CurrGameServer.serverId + "";
				gs.RequestEnterLoginServer();
			}
			break;
		case NetSender.CONFIRM_SERVER:
			gs.ReceiveLoginConfirmGameServer(pak.Decode<LS2C_Confirm_Server_Res>());
			break;
		case NetSender.ENTER_GAME_SERVER:
			// Both entering the game server and reconnecting switch encryption on through
			// StartCrypt.
			gs.StartCrypt();
			GameDefines.loginFinish = true;
			MonkeyGameLog.SetofflineDiscountPrice(((GS2C_Enter_Game_Res)pak.Decode<GS2C_Enter_Game_Res>().m_object).goodsPrices[GameDefines.GoodsId]);
			break;
		case NetSender.RECONNECT:
			gs.StartCrypt();
			break;
		case NetSender.HEART_BEAT:
			gs.ReceiveHeartBeat();
			break;
		case NetSender.PAY_ADD_ORDER:
			Globals.Instance.MCYReceiver.ReceivePayAddOrder(pak.Decode<GS2C_Pay_Add_Order_Res>());
			break;
		case NetSender.PAY_IS_BUY:
			// Stage 4 asks every frame until an answer moves it on; later answers find it moved.
			if (((GS2C_Pay_Is_Buy_Res)pak.Decode<GS2C_Pay_Is_Buy_Res>().m_object).isBuy && ThirdPartyPlatform.iBuyGameNextPlayer == 4)
			{
				ThirdPartyPlatform.iBuyGameNextPlayer = 5;
			}
			break;
		}
	}
}
