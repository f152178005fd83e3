/*
 * Drives sign-in, heartbeats, reconnection and the packet cipher against a local GameServer on a
 * free port. It checks the opcodes the server received, the session keys it issued and how the
 * client reacts to error codes. Login starts the server before the game, so
 * GameDefines.GAME_SERVER_PORT already holds the new port when the client connects. It then runs
 * frames until GameDefines.loginFinish turns true. The tests share static state in Globals and
 * GameDefines, so Dispose closes the net manager and stops the server after each test. The
 * assembly attribute in Host runs the tests one at a time.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Cryptography;
using main;
using sg;
using Xunit;

public class LoginTests : IDisposable
{
	/// <summary>
	/// Set only by Login, so it stays null in tests that never sign in; Dispose and Count rely on
	/// that.
	/// </summary>
	GameServer server_;
	Main main_;

	/// <summary>Starts the stand-in on a free port and the game, signs in as a new user would and
	/// runs frames until the client has entered the game server.</summary>
	GSNetManager Login()
	{
		server_ = Host.Server();
		main_ = Host.Start();
		// Well over a minute after the start: no heartbeat answer yet is no lost connection.
		UnityEngine.Time.time = 100;
		// Both flags are cleared first, so the wait below sees this login finish and not one left
		// over from an earlier test.
		GameDefines.loginFinish = false;
		Globals.Instance.Is_NextFlagRestart = false;
		// Starts the sign-in as a new user would; the steps that follow happen over frames.
		ThirdPartyPlatform.AtlanticLogin();
		// Runs at most 500 frames, 1 ms apart, stopping as soon as loginFinish is true. If it
		// never turns true, the assertion below fails.
		Frames(500, () => GameDefines.loginFinish);
		Assert.True(GameDefines.loginFinish);
		return Globals.Instance.MGSNetManager;
	}

	void Frames(int n, Func<bool> done = null)
	{
		Host.Frames(main_, n, done);
	}

	int Count(int opcode)
	{
		// Counts under the list's own lock, so the server cannot change received_ in the middle of
		// the count.
		lock (server_.received_)
		{
			return server_.received_.Count(op => op == opcode);
		}
	}

	/// <summary>
	/// Runs after each test. It closes and drops the shared net manager so the next Login builds a
	/// fresh one, then stops the server. Both steps are null-checked for tests that never signed
	/// in.
	/// </summary>
	public void Dispose()
	{
		Globals.Instance.MGSNetManager?.Close();
		Globals.Instance.MGSNetManager = null;
		server_?.Stop();
	}

	[Fact]
	public void SignsInStepByStepThenHeadersAreEncrypted()
	{
		GSNetManager gs = Login();
		ActorData actor = Globals.Instance.MGameDataManager.MActorData;
		// By the end of login the server must have received exactly opcodes 1 to 6, in this order.
		Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, server_.received_);
		// The client's key must equal the key the server stored under this player's id.
		Assert.Equal(server_.sessions_[actor.PlayerID], gs.sessionKey);
		Assert.Equal("1", GameDefines.Setting_GameServerID);
		Assert.True(gs.HasEnterGS);
		Assert.False(Globals.Instance.Is_NextFlagRestart);
		// The stand-in reads the next header only if the client encrypted it with the same key.
		Frames(310);
		// 310 frames reach past the first heartbeat, which the heartbeat test places between frame
		// 300 and frame 310.
		Assert.Equal(NetSender.HEART_BEAT, server_.received_.Last());
	}

	[Fact]
	public void HeartbeatsEveryTenSecondsAndThreeMissesReconnect()
	{
		GSNetManager gs = Login();
		// No beat has been sent 300 frames after login; by 310 frames there is exactly one.
		Frames(300);
		Assert.Equal(0, Count(NetSender.HEART_BEAT));
		Frames(10);
		Assert.Equal(1, Count(NetSender.HEART_BEAT));
		// Each answer resets the misses: four beats and no reconnect.
		Frames(900);
		// 310 + 900 = 1210 frames hold four beats, so beats come about 300 frames apart.
		Assert.Equal(4, Count(NetSender.HEART_BEAT));
		Assert.Equal(0, Count(NetSender.RECONNECT));
		// Two beats go unanswered; the server is back for the third miss: the client re-enters.
		server_.Stop();
		Frames(600);
		// The 600 frames without a server span two beat intervals; the server is back within the
		// next 620 frames, when the third miss brings one RECONNECT.
		server_.Start();
		Frames(620);
		Assert.Equal(1, Count(NetSender.RECONNECT));
		Assert.Equal(NetSender.HEART_BEAT, server_.received_.Last());
		Assert.True(gs.HasEnterGS);
		Assert.False(Globals.Instance.Is_NextFlagRestart);
		// Stopped for good: the reconnect fails and flags a restart.
		server_.Stop();
		Frames(950);
		// Within 950 frames the failed reconnect leaves the game server and sets
		// Is_NextFlagRestart.
		Assert.False(gs.HasEnterGS);
		Assert.True(Globals.Instance.Is_NextFlagRestart);
	}

	[Fact]
	public void DeviceIdSignsInAndSessionKeyAnswers()
	{
		GSNetManager gs = Login();
		ActorData actor = Globals.Instance.MGameDataManager.MActorData;
		// Without a call to SetUserMacDerivce, the device id is the platform's
		// deviceUniqueIdentifier.
		Assert.Equal(UnityEngine.SystemInfo.deviceUniqueIdentifier, gs.GetUserMacDevice());
		// SrpSessionKey is the hex string of the server's key bytes, and ActorData.SessionKey
		// holds the same string.
		Assert.Equal(HashUtilities.ArrayToString(server_.sessions_[actor.PlayerID]), gs.SrpSessionKey());
		Assert.Equal(actor.SessionKey, gs.SrpSessionKey());
		gs.SetUserMacDerivce("d7654321");
		Assert.Equal("d7654321", gs.GetUserMacDevice());
		// Signs in again with the changed device id. The wait below expects the new player id
		// 7654321, the digits of that id, and a session key that follows the server's entry for
		// it.
		gs.RequestLoginChallenge(GameDefines.Setting_LoginName, GameDefines.Setting_LoginPass);
		Frames(500, () => actor.PlayerID == 7654321);
		Assert.Equal(HashUtilities.ArrayToString(server_.sessions_[7654321]), gs.SrpSessionKey());
	}

	/// <summary>
	/// Wraps a response object in a Packet, so the Receive handlers can be called directly without
	/// a socket.
	/// </summary>
	static Packet Answer(object message)
	{
		return new Packet { m_object = message };
	}

	[Fact]
	public void ErrorCodesTakeTheirBranches()
	{
		// A GSNetManager with no connection; each handler below gets a response built by hand.
		GSNetManager gs = new GSNetManager();
		GameDefines.DownloadSkipToUrl = null;
		// Code 10037 without isEnforceUpgrade leaves DownloadSkipToUrl null; with isEnforceUpgrade
		// the download URL is stored.
		gs.ReceiveCheckChannelAndVersion(Answer(new LS2C_Channel_And_Version_Res { errorCode = 10037, versionDownload = "http://127.0.0.1/a" }));
		Assert.Null(GameDefines.DownloadSkipToUrl);
		gs.ReceiveCheckChannelAndVersion(Answer(new LS2C_Channel_And_Version_Res { errorCode = 10037, isEnforceUpgrade = true, versionDownload = "http://127.0.0.1/a" }));
		Assert.Equal("http://127.0.0.1/a", GameDefines.DownloadSkipToUrl);
		// Codes 10051 and 10001 each clear the stored password. It is set back to "pass" before
		// each code, so each clearing is seen.
		foreach (int code in new[] { 10051, 10001 })
		{
			GameDefines.Setting_LoginPass = "pass";
			gs.ReceiveLoginChallenge(Answer(new LS2C_Login_Challenge_Res { errorCode = code }));
			Assert.Equal("", GameDefines.Setting_LoginPass);
		}
		GameDefines.Setting_LoginPass = "pass";
		// Code 10052 on the proof marks the user unverified and also clears the password.
		gs.ReceiveLoginProof(Answer(new LS2C_Login_Proof_Res { errorCode = 10052 }));
		Assert.False(gs.IsUserVerify);
		Assert.Equal("", GameDefines.Setting_LoginPass);
		// Codes that need a new login drop the activation code input; the others keep it.
		foreach ((int code, bool keeps) in new[] { (10050, true), (10041, true), (10040, true), (10015, true), (10001, false) })
		{
			// Both flags are set again before each code, so every case starts alike; in the table
			// only 10001 clears IsInputActivtionCode.
			ThirdPartyPlatform.needActivtionCode = true;
			ThirdPartyPlatform.IsInputActivtionCode = true;
			gs.ReceiveLoginConfirmGameServer(Answer(new LS2C_Confirm_Server_Res { errorCode = code }));
			Assert.Equal(keeps, ThirdPartyPlatform.IsInputActivtionCode);
		}
		// Reset so that later tests do not inherit the activation-code requirement.
		ThirdPartyPlatform.needActivtionCode = false;
	}

	[Fact]
	public void SrpMatchesAKnownComputation()
	{
		Assert.Equal("8fe4c11451281c094a6578e6ddbf5eed", HashUtilities.CalculateMD5Hash("pw"));
		SecureRemotePassword srp = new SecureRemotePassword("123456", HashUtilities.CalculateMD5Hash("pw"));
		// Fixing the private value a_ makes A, the proof M and the raw session key deterministic,
		// so they can be compared with hex computed in advance.
		srp.a_ = 12345;
		srp.PublicEphemeralValueB = new BigInteger(HashUtilities.AddZeroFirst(Convert.FromHexString(string.Concat(Enumerable.Repeat("c0ffee", 10)))));
		srp.Salt = new BigInteger(HashUtilities.AddZeroFirst(Convert.FromHexString("0102030405060708")));
		Assert.StartsWith("b60c5ad6eb94dc84", HashUtilities.ArrayToString(srp.PublicEphemeralValueA.getBytes()));
		Assert.Equal("13e3325179292438f15e50df58bcb6e16edf8a39", HashUtilities.ArrayToString(srp.ClientSessionKeyProof_M.getBytes()));
		Assert.StartsWith("8c58650e3161bc3a47ae4d2bee98311e", HashUtilities.ArrayToString(srp.SessionKeyRaw.getBytes()));
		// getBytes drops leading zero bytes: the six bytes 00 00 01 00 00 02 come back as the four
		// bytes 01 00 00 02.
		Assert.Equal(new byte[] { 1, 0, 0, 2 }, new BigInteger(new byte[] { 0, 0, 1, 0, 0, 2 }).getBytes());
	}

	[Fact]
	public void HeaderCipherRoundTrips()
	{
		GSNetManager gs = new GSNetManager();
		gs.sessionKey = new byte[] { 9, 8, 7, 6, 5 };
		PacketCrypt server = new PacketCrypt(gs.sessionKey, true);
		byte[] frame = Packet.Frame(NetSender.HEART_BEAT, new { });
		byte[] sent = (byte[])frame.Clone();
		// Before StartCrypt, OnEncrypt leaves the frame unchanged.
		gs.OnEncrypt(sent);
		Assert.Equal(frame, sent);
		// From here on only the first four bytes, the header, are encrypted; the body passes
		// through as it was.
		gs.StartCrypt();
		// Three rounds check that the client and server ciphers stay in step over successive
		// frames in both directions.
		for (int i = 0; i < 3; i++)
		{
			sent = (byte[])frame.Clone();
			gs.OnEncrypt(sent);
			Assert.NotEqual(frame.Take(4), sent.Take(4));
			Assert.Equal(frame.Skip(4), sent.Skip(4));
			// The server-side PacketCrypt, built with true, decrypts the 4-byte header back to the
			// plain frame. It then encrypts it again for the client to decrypt.
			server.Decrypt(sent, 0, 4);
			Assert.Equal(frame, sent);
			server.Encrypt(sent, 0, 4);
			gs.OnDecrypt(sent);
			Assert.Equal(frame, sent);
		}
	}

	[Fact]
	public void FramesAreSplitAndHandedOutOneAFrame()
	{
		// A bare listener on a free port takes the server's place; it stops once it has accepted
		// the one client.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		GSNetManager gs = new GSNetManager();
		gs.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
		using TcpClient peer = listener.AcceptTcpClient();
		listener.Stop();
		// Each frame carries a forced-upgrade answer, so the URL it stores shows which frame the
		// client handled.
		Func<string, byte[]> upgrade = url => Packet.Frame(NetSender.CHECK_VERSION, new LS2C_Channel_And_Version_Res { errorCode = 10037, isEnforceUpgrade = true, versionDownload = url });
		byte[] third = upgrade("u3");
		NetworkStream stream = peer.GetStream();
		// Two whole frames arrive in one write. The third is split at bytes 2 and 7, with pauses
		// between, so the client must join partial reads into one frame.
		stream.Write(upgrade("u1").Concat(upgrade("u2")).ToArray());
		stream.Write(third, 0, 2);
		Thread.Sleep(50);
		stream.Write(third, 2, 5);
		Thread.Sleep(50);
		stream.Write(third, 7, third.Length - 7);
		Thread.Sleep(100);
		// Each FixedUpdate hands out exactly one frame: after the first call the URL is u1, then
		// u2, then u3.
		foreach (string url in new[] { "u1", "u2", "u3" })
		{
			gs.FixedUpdate();
			Assert.Equal(url, GameDefines.DownloadSkipToUrl);
		}
		gs.Close();
	}
}
