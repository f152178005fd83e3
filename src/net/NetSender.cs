/// <summary>Builds and sends the client's requests. An answer carries its request's opcode.</summary>
public class NetSender : Singleton<NetSender>
{
	/// <summary>
	/// Packet frames hold the opcode in 2 bytes, so these values must stay below 65536. They must
	/// also stay distinct, since an answer is matched to its request by opcode.
	/// </summary>
	public const int CHECK_VERSION = 1, VERIFY_SESSION = 2, LOGIN_CHALLENGE = 3, LOGIN_PROOF = 4,
		CONFIRM_SERVER = 5, ENTER_GAME_SERVER = 6, HEART_BEAT = 7, RECONNECT = 8,
		PAY_ADD_ORDER = 9, PAY_IS_BUY = 10;

	/// <summary>
	/// Every request goes through here to the shared network manager. The message is an anonymous
	/// object built from the caller's parameters, so renaming a parameter renames that property of
	/// the message.
	/// </summary>
	private static void Send(int opcode, object message)
	{
		Globals.Instance.MGSNetManager.Send(opcode, message);
	}

	public void RequestCheckChannelAndVersion(string channel, string version, string sdkVersion)
	{
		Send(CHECK_VERSION, new { channel, version, sdkVersion });
	}

	public void RequestTh3PlatformVerifySession(string sessionId, string channel, string sdkVersion, int bindFlag)
	{
		Send(VERIFY_SESSION, new { sessionId, channel, sdkVersion, bindFlag });
	}

	public void RequestLoginChallenge(string account, string deviceUniqueId, string cooperateId)
	{
		Send(LOGIN_CHALLENGE, new { account, deviceUniqueId, cooperateId });
	}

	public void RequestLoginProof(byte[] a, byte[] m1, string sdkVersion, int gameId)
	{
		Send(LOGIN_PROOF, new { a, m1, sdkVersion, gameId });
	}

	public void RequestLoginConfirmGameServer(long playerId, int serverId, string activationCode)
	{
		Send(CONFIRM_SERVER, new { playerId, serverId, activationCode });
	}

	public void RequestEnterGameServer(long playerId, string sessionKey, string[] versions)
	{
		Send(ENTER_GAME_SERVER, new { playerId, sessionKey, versions });
	}

	public void RequestHeartBeat()
	{
		// The empty object carries no fields, so the opcode alone makes up the request.
		Send(HEART_BEAT, new { });
	}

	public void RequestReConnectGameServer(long playerId)
	{
		// Only the player id is sent; no session key goes with it, unlike on entering the server.
		Send(RECONNECT, new { playerId });
	}

	public void RequestPayAddOrder(string productId, string payChannelId, string channelId)
	{
		Send(PAY_ADD_ORDER, new { productId, payChannelId, channelId });
	}

	public void SendGetPayIsBuy()
	{
		Send(PAY_IS_BUY, new { });
	}
}
