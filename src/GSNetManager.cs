/*
 * Drives a client's login and game-server session over the base NetManager: a version check leads
 * to a platform session check, then a two-step SRP exchange (challenge, then proof) whose session
 * key is stored on the actor data, then a server confirmation that marks the client logged in and
 * asks to enter the game server. Each Receive method reads a typed response from Packet.m_object
 * and only advances on errorCode 10000, so the steps must run in that order. ReceiveLoginChallenge
 * needs the srpProtocol built by RequestLoginChallenge, and StartCrypt needs the sessionKey set by
 * ReceiveLoginProof. Once logged in, FixedUpdate runs a heartbeat timer and a silence watchdog,
 * and reconnects reset the encryption state.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using sg;
using Cryptography;

public class GSNetManager : NetManager
{
	/// <summary>
	/// Mixed into the device-derived password in RequestLoginChallenge, so any change alters the
	/// hash fed to the SRP exchange for every device.
	/// </summary>
	private const string sandHashKey = "SAND_HASH_KEY_PLACEHOLDER";

    /// <summary>
    /// Reconnect failures get an extra log on every multiple of this count, e.g. the 2nd, 4th and
    /// 6th failure.
    /// </summary>
    public static readonly int RECONNECT_FAIL_LIMIT = 2;
    /// <summary>
    /// Number of heartbeat intervals counted without a reply before RequestHeartBeat reconnects.
    /// </summary>
    public static readonly int HB_SEND_FAIL_LIMIT = 3;
    /// <summary>
    /// Seconds between heartbeats; with the fail limit it also sets the FixedUpdate watchdog at 10
    /// * 3 * 2 = 60 seconds without a heartbeat reply.
    /// </summary>
    public static readonly float HB_SEND_INTERVAL = 10.0f;
	public static readonly float HB_C2GS_OVER_TIME = 5.0f;
	
	public enum GSLoginState
	{
		LatestLogin = 1,//用户更新登陆过的
		OnceLogin = 2, //只前登陆过
		NeverLogin = 3 //没有登陆过
	}
	
	public enum GSRecommendState
	{
		Recommend = 1, //推荐
		NotRecommend = 2 //不推荐
	}
	
    public GSNetManager()
    {
        m_state = ConnectionState.NotConnect;
        m_sequencePacket = true;
        reconnectCount = 0;
        reconnectInterval = 0.0f;
        hbSendTime = 0;
        hbReceiveTime = 0;
        hbIntervalTimer = 0.0f;
        hbSendCount = 0;
        hbConnectTimer = 0.0f;
        HasEnterGS = false;
        isEncryptProtol = false;
    }
	
    private long hbSendTime;
    private long hbReceiveTime;
	/// <summary>
	/// Gates the silence watchdog in FixedUpdate.
	/// </summary>
	private bool hbIsWaitTime = true;
    private float hbIntervalTimer;
    private int hbSendCount;
    private float hbConnectTimer;
	/// <summary>
	/// Time.time of the last heartbeat reply or successful login confirmation; FixedUpdate measures
	/// silence from it.
	/// </summary>
	private float hbWaitTime;
	private bool canGetNextMessage = true;
	/// <summary>
	/// Set by a successful login confirmation; until then FixedUpdate skips heartbeats and the
	/// watchdog.
	/// </summary>
	private bool m_hasLogined;
	/// <summary>
	/// When set, the next successful version check sends the session verification with flag 1 and
	/// clears it.
	/// </summary>
	private bool m_needBind;
	public static LS2C_Confirm_Server_Res G_confirmLoginGameServer;
	/// <summary>
	/// Created per login attempt by RequestLoginChallenge and filled in by the challenge and proof
	/// replies.
	/// </summary>
	private SecureRemotePassword srpProtocol;
	
    public bool HasEnterGS
    {
        get;
        set;
    }
    /*********************必要具体实现方法****************************/
	
    public override bool BeCanGetNextMessage()
	{
        return canGetNextMessage;
    }
	
    public void RequestHeartBeat()
    {
        // Adds whole intervals elapsed; FixedUpdate calls this once the timer reaches 10 seconds,
        // so each unanswered call usually adds 1 and the third in a row reconnects (3 >= 3).
        hbSendCount += (int)(hbIntervalTimer / HB_SEND_INTERVAL);
		
        if (hbSendCount >= HB_SEND_FAIL_LIMIT)
        {
            ReconnectServer();//尝试重连
            Debug.Log("[HeartBeat:]The net connect is lost. will try reconnect the net.");
            return;
        }
        
		// No heartbeat is sent while the connection is in the failed state.
		if (m_state != ConnectionState.ConnectFailed)
		{
            NetSender.Instance.RequestHeartBeat();
        }
    }
   
    public void ShowNetWait(int code)
    {
    }

    public void HideNetWait(int code)
    {
    }

    public void ReceiveHeartBeat()
    {
        // Resets both the missed-heartbeat count and the watchdog start.
        hbWaitTime = Time.time;
        hbSendCount = 0;
    }

    protected override void ReconnectServer()
    {
        base.ReconnectServer();
        // Clearing the crypt state makes the next StartCrypt build a fresh PacketCrypt from the
        // then-current sessionKey; packets pass unencrypted until then.
        hbSendCount = 0;
        HasEnterGS = false;
        isEncryptProtol = false;
        packetCrypt = null;
    }
    
    protected override void ReconnectDoneProc(ConnectionState state)
    {
        // On success the reconnect counter restarts and the game server is asked to resume the
        // stored PlayerID.
        if (state == ConnectionState.Connected)
        {
            reconnectCount = 0;
            //reConnect EnterGameServer
            long playerid = Globals.Instance.MGameDataManager.MActorData.PlayerID;
            NetSender.Instance.RequestReConnectGameServer(playerid);
            Debug.Log("[Reconnect:]Try reconnect game server is successful.");
		}
		else if (state == ConnectionState.ConnectFailed ||
                 state == ConnectionState.NotConnect)
		{

			reconnectCount += 1;
            if (reconnectCount % RECONNECT_FAIL_LIMIT == 0)
            {
                Debug.Log("[Reconnect:]The connect time is too long. please quit game.");
            }
			// Every failure asks for a restart through Is_NextFlagRestart; the counter only
			// decides when the extra log appears.
			Globals.Instance.Is_NextFlagRestart = true;
            Debug.Log("[Reconnect:]The connect request is failed.");
		}
        Debug.Log("[Reconnect:]Try reconnect game server count is " + reconnectCount);
    }

    public void printKey(byte[] ar)
    {
        // Writes each byte as two lowercase hex digits, e.g. {0x0A, 0xFF} becomes 0aff.
        string hex = string.Empty;
        for (int i = 0; i < ar.Length; i++)
        {
            hex += ar[i].ToString("x2");
        }
        Debug.LogWarning("byte[] ar:"+hex);
    }
    #region//解密
    public void StartCrypt()
    {
        HasEnterGS = true;
        isEncryptProtol = true;
        canGetNextMessage = true;
        // Only the first call after a reconnect creates the cipher; later calls keep the existing
        // one and its state.
        if (packetCrypt == null)
        {
            packetCrypt = new PacketCrypt(sessionKey);
        }
    }

    public override void OnEncrypt(byte[] data)
	{
        // Until StartCrypt runs, packets pass through unchanged.
        if (!isEncryptProtol)
		{
            return;
        }
        packetCrypt.Encrypt(data, 0, 4);
	}

	public override void OnDecrypt(byte[] data)
	{
        if (!isEncryptProtol)
		{
            return;
        }
        packetCrypt.Decrypt(data, 0, 4);
	}
	#endregion
	
	public override void FixedUpdate()
	{
	    // Before a successful login confirmation only the base update runs.
	    if (!m_hasLogined)
		{
			base.FixedUpdate();
			return;
		}
		if(IsValidate())
		{
	        if (m_state == ConnectionState.Connected && HasEnterGS)
			{
	            // The timer is reset to zero after a heartbeat is sent, so any excess over 10
	            // seconds is dropped rather than carried over.
	            if (hbIntervalTimer >= HB_SEND_INTERVAL)
				{
	                RequestHeartBeat();
	                hbIntervalTimer = 0.0f;
	            }
				else
				{
	                hbIntervalTimer += Time.deltaTime;
	            }
	        }
			// Flags a restart after 60 seconds without a heartbeat reply, independent of the
			// connection state checked above.
			if (hbIsWaitTime&&Time.time - hbWaitTime > HB_SEND_INTERVAL * HB_SEND_FAIL_LIMIT * 2.0f)
			{
				 Globals.Instance.Is_NextFlagRestart = true;
			}
		}     
        base.FixedUpdate();
	}
	
    protected override void OnPacket(Packet pak)
    {
        base.OnPacket(pak);
    }

    private void Start()
    {
    }
	
    string m_udid = string.Empty;
	
    public string M_udid
    {
        get
        {   
            return m_udid;
        }
    }
    public bool IsUserVerify
    {
        get;
        internal set;
    }
	
    /// <summary>
    /// Returns null until RequestLoginChallenge has created the SRP object.
    /// </summary>
    public string SrpSessionKey()
    {
        if (srpProtocol != null)
        {
            return HashUtilities.ArrayToString(srpProtocol.SessionKeyRaw.getBytes());
        }
        return null;
    }

    public sg.LS2C_Login_Proof_Res.LoginGameServer CurrGameServer
    {
        get;
        set;
    }
    
    public List<sg.LS2C_Login_Proof_Res.LoginGameServer> AllGameServers
    {
        get;
        set;
    }

	#region GS到CS
	/// <summary>
	/// 设置udid
	/// </summary>
	public void SetUserMacDerivce(string userUDID)
	{
        m_udid = userUDID;
    }
	
	/// <summary>
	/// 获取udid
	/// </summary>
	public string GetUserMacDevice()
	{
        // Falls back lazily to Unity's device identifier when no UDID was set.
        if (m_udid.Length < 1)
		{
            m_udid = SystemInfo.deviceUniqueIdentifier;
        }
        return m_udid;
    }
	
	/// <summary>
	/// 请求版本检查
	/// </summary>
	public void RequestCheckChannelAndVersion(string channel, string version, string sdkVersion)
	{
	    NetSender.Instance.RequestCheckChannelAndVersion(channel, version,sdkVersion);
	}
	public void ReceiveCheckChannelAndVersion(Packet pak)
	{
		LS2C_Channel_And_Version_Res response = (LS2C_Channel_And_Version_Res)pak.m_object;
		Debug.LogWarning("ReceiveCheckChannelAndVersion---"+response.errorCode);
		 // Only errorCode 10000 continues the login; SDK logins send the platform channel, others
		 // send GameDefines.PlatBririlin, each with flag 0 unless a bind was pending.
		 if (response.errorCode == 10000)
		{
		    Debug.LogWarning("ReceiveCheckChannelAndVersion---"+response.errorCode);
			if(ThirdPartyPlatform.useSDKLogin)
		    {
			    Debug.LogWarning("==========================>ThirdPartyPlatform.useSDKLogin : true");
				Debug.LogWarning("m_needBind==========================>"+m_needBind);
			    if (m_needBind)
				{
                    //去除绑定提示
                    m_needBind = false;
					Debug.LogWarning ("Channel Send 1 : " + ThirdPartyPlatform.ChannelId);
                    NetSender.Instance.RequestTh3PlatformVerifySession(ThirdPartyPlatform.SessionId, ThirdPartyPlatform.ChannelId, 
						ThirdPartyPlatform.SDKVersion, 1);
                }
				else
				{
				Debug.LogWarning ("Channel Send 1 : " + ThirdPartyPlatform.ChannelId);
			    NetSender.Instance.RequestTh3PlatformVerifySession(ThirdPartyPlatform.SessionId, ThirdPartyPlatform.ChannelId, 
					ThirdPartyPlatform.SDKVersion, 0);
					}
		    }
				else
					{
				Debug.LogWarning("==========================>ThirdPartyPlatform.useSDKLogin : false");

			    NetSender.Instance.RequestTh3PlatformVerifySession(ThirdPartyPlatform.SessionId, GameDefines.PlatBririlin, 
					ThirdPartyPlatform.SDKVersion,0);
			}
        }
		else if (response.errorCode == 10037)
		{
            // For 10037 the download URL is stored only when the upgrade is enforced; the login
            // does not continue.
            if (response.isEnforceUpgrade)
			{
                GameDefines.DownloadSkipToUrl = response.versionDownload;
            }
        }

	}
	
	/// <summary>
	/// 请求平台验签
	/// </summary>
	public void ReceiveTh3PlatformVerifySession(Packet pak)
	{
	    LS2C_Verify_Session_Res response = (LS2C_Verify_Session_Res)pak.m_object;
        // On 10000 the login name becomes the cuid as text; whether the challenge is sent depends
        // on the branches below.
        if (response.errorCode == 10000)
		{

            //是否要绑定
            if (response.bindFlag == 0)
			{
                //不需要绑定直接进入
			    GameDefines.Setting_LoginName = response.cuid+"";
			    ThirdPartyPlatform.UserUniqId = response.cuid;
			    Debug.LogWarning("SendUserID+"+response.cuid);
				// With no sessionId the challenge is skipped only when dPlayerId is non-empty and
				// dTypeId is neither PlatBririlin nor "shijun"; every other case sends it.
				if(response.sessionId.Length <= 0)
				{
					if(response.dPlayerId.Length > 0 && response.dTypeId != GameDefines.PlatBririlin && response.dTypeId != "shijun")
					{
					}
					else if(response.dPlayerId.Length > 0)
					{
                        RequestLoginChallenge(GameDefines.Setting_LoginName, GameDefines.Setting_LoginPass);
					}
					else
					{
                        RequestLoginChallenge(GameDefines.Setting_LoginName, GameDefines.Setting_LoginPass);
					}
				}
				else
				{
					// With a sessionId the challenge is sent unless fPlayerId is empty while
					// dPlayerId is non-empty and dTypeId equals PlatBririlin.
					if(response.fPlayerId.Length > 0 || !(response.dPlayerId.Length > 0 && response.dTypeId == GameDefines.PlatBririlin))
					{
                        RequestLoginChallenge(GameDefines.Setting_LoginName, GameDefines.Setting_LoginPass);
                    }
				}
            }
			else
			{
			    GameDefines.Setting_LoginName = response.cuid+"";
			    ThirdPartyPlatform.UserUniqId = response.cuid;
			    Debug.LogWarning("SendUserID+"+response.cuid);
				
                RequestLoginChallenge(GameDefines.Setting_LoginName, GameDefines.Setting_LoginPass);
            }
        }
	}
	
	
	/// <summary>
	/// 客户端请求连接网关进行登录请求
	/// </summary>
	public void RequestLoginChallenge(string account, string password)
	{
        string userAccount = account;
		string plainPassword = password;
        string udid = m_udid;
		
        string cooperateId = GameDefines.PlatBririlin;
		
        // Substring(1, 3) below needs at least four characters in the UDID, or it throws.
        if (udid.Length < 1)
		{
            m_udid = SystemInfo.deviceUniqueIdentifier;
            udid = SystemInfo.deviceUniqueIdentifier;
        }
		
		Debug.LogWarning("request challenge "+udid);
		if(ThirdPartyPlatform.useSDKLogin)
		{
		    Debug.LogWarning("ThirdPartyPlatform.useSDKLogin!!!!!!!!!!!!");
			// The password is the UDID, the key and UDID characters 1 to 3, e.g. "abcdef" yields
			// "abcdef" + key + "bcd"; only the account and cooperateId differ between the
			// branches.
			string udidPart = udid.Substring(1, 3);
            plainPassword = udid + sandHashKey + udidPart;
            cooperateId = ThirdPartyPlatform.PlatformName;
		}
		else
		{
			Debug.LogWarning("No!!!!ThirdPartyPlatform.useSDKLogin!!!!!!!!!!!!");
            // Without SDK login the account is built from the UDID's digits, so it stays the same
            // for a device.
            userAccount = ParseNumberString(udid);
			string udidPart = udid.Substring(1, 3);
            plainPassword = udid +sandHashKey + udidPart;
		}
        string passWord = HashUtilities.CalculateMD5Hash(plainPassword);
        // The SRP object gets the upper-cased account and the hashed password, while the server
        // request carries the account as given.
        srpProtocol = new SecureRemotePassword(userAccount.ToUpper(), passWord);
        Debug.LogWarning("userAccount==========="+userAccount);
        Debug.LogWarning("deviceUniqueId==========="+udid);
        Debug.LogWarning("cooperateId==========="+cooperateId);
        NetSender.Instance.RequestLoginChallenge(userAccount, udid,cooperateId);
    }

    /// <summary>
    /// Keeps digits in order and stops once nine are collected, e.g. "a1b2c3" gives "123"; with no
    /// digits it returns the fixed account "188888".
    /// </summary>
    private string ParseNumberString(string deviceUniqueId)
    {
        StringBuilder tmpAccount = new StringBuilder();
        for (int i = 0; i < deviceUniqueId.Length; ++i)
        {
            char c = deviceUniqueId[i];
            if (char.IsDigit(c))
            {
                tmpAccount.Append(c);
                if (tmpAccount.Length > 8)
                    break;
            }
        }
        if (tmpAccount.Length == 0)
        {
            return "188888";
        }
        return tmpAccount.ToString();
    }
	
    public void ReceiveLoginChallenge(Packet pak)
    {
        LS2C_Login_Challenge_Res response = (LS2C_Login_Challenge_Res)pak.m_object;
        if (response.errorCode == 10000)
        {
			Debug.LogWarning(" receiveLoginChallenge ");
            // Server B and salt are set before A and the client proof M are read, since M depends
            // on them; any other code clears the saved password and stops.
            srpProtocol.PublicEphemeralValueB = new BigInteger(HashUtilities.AddZeroFirst(response.b));
            srpProtocol.Salt = new BigInteger(HashUtilities.AddZeroFirst(response.salt));

            byte[] tmpPublicEphemeralValueA = srpProtocol.PublicEphemeralValueA.getBytes();
            byte[] tmpClientSessionKeyProof_M = srpProtocol.ClientSessionKeyProof_M.getBytes();

            NetSender.Instance.RequestLoginProof(tmpPublicEphemeralValueA, tmpClientSessionKeyProof_M, ThirdPartyPlatform.SDKVersion, GameDefines.GAME_ID);
        }
		else if(response.errorCode == 10051)
		{
            GameDefines.Setting_LoginPass = string.Empty;
            Debug.Log("[LSNetManager]: "+response.errorCode+" In ReceiveLoginChallenge");
		}
		else
		{
            GameDefines.Setting_LoginPass = string.Empty;
            Debug.Log("[LSNetManager]: "+response.errorCode+" In ReceiveLoginChallenge");
		}
    }

    public void ReceiveLoginProof(Packet pak)
    {
        LS2C_Login_Proof_Res response = (LS2C_Login_Proof_Res)pak.m_object;
        if (response.errorCode == 10000)
        {
            ThirdPartyPlatform.needActivtionCode = response.isNeedActivation;
            // Stores the server proof, marks the user verified and copies the SRP session key into
            // sessionKey for StartCrypt; the key is also kept as lowercase hex on the actor data
            // for RequestEnterGameServer.
            srpProtocol.ServerProof = new BigInteger(HashUtilities.AddZeroFirst(response.m2));
            IsUserVerify = true;
            Globals.Instance.MGSNetManager.sessionKey = srpProtocol.SessionKeyRaw.getBytes();
            Globals.Instance.MGameDataManager.MActorData.PlayerID = response.accountID;
            Globals.Instance.MGameDataManager.MActorData.PresentPlayerIcon = response.playerAvatar;
            Globals.Instance.MGameDataManager.MActorData.PresentPlayerLv = response.playerDegree;
            Globals.Instance.MGameDataManager.MActorData.PresentPlayerName = response.playerName;

            StringBuilder keyHex = new StringBuilder();
            for (int i = 0; i < Globals.Instance.MGSNetManager.sessionKey.Length; i++)
            {
                keyHex.Append(Globals.Instance.MGSNetManager.sessionKey[i].ToString("x2"));
            }
            Globals.Instance.MGameDataManager.MActorData.SessionKey = keyHex.ToString();
        }
		else
		{
            IsUserVerify = false;
            GameDefines.Setting_LoginPass = string.Empty;
            Debug.Log("[LSNetManager]: "+response.errorCode+" In ReceiveLoginProof");
		}
    }

    public void RequestEnterLoginServer(string actCode = "-1")
    {
        long playerid = Globals.Instance.MGameDataManager.MActorData.PlayerID;
        // int.Parse throws if the configured server ID is not numeric; screen quality is forced to
        // 1 and saved on every call.
        int serverid = int.Parse(GameDefines.Setting_GameServerID);
        NetSender.Instance.RequestLoginConfirmGameServer(playerid, serverid, actCode);
        GameDefines.Setting_ScreenQuality = 1;
        GameDefines.WriteConfigFile();
    }

    public void ReceiveLoginConfirmGameServer(Packet pak)
    {
		Debug.LogWarning("[ReceiveLoginConfirmGameServer]================================[Start01]");

        LS2C_Confirm_Server_Res response = null;
        // A null packet returns before any state changes.
        if (pak != null)
		{
            response = (LS2C_Confirm_Server_Res)pak.m_object;
        }
		else
		{
            return;
        }
		Debug.LogWarning("[ReceiveLoginConfirmGameServer]================================[Start02]");

        bool needReLogin = false;
        if (response.errorCode == 10000)
        {
            // Success marks the login done and starts the watchdog clock before entering the game
            // server.
            m_hasLogined = true;
            hbWaitTime = Time.time;
            Debug.Log("[LSNetManager]: before request enter ReceiveLoginConfirmGameServer");
			Debug.LogWarning("[ReceiveLoginConfirmGameServer]================================[Start03]");
            RequestEnterGameServer(ThirdPartyPlatform.LoginAdress);
            Debug.Log("[LSNetManager]: Success In ReceiveLoginConfirmGameServer");
            ThirdPartyPlatform.needActivtionCode = false;
		}
		else
		{
			Debug.LogWarning("[ReceiveLoginConfirmGameServer]================================[Start End errorrrrrrrrrrrrrrrrrrrrrrrrrrrrrrrrrrrrrrrrrr]");
		}
        // needReLogin ends true for every code except 10050, 10041, 10040 and 10015, e.g. 10000
        // gives true and 10040 gives false.
        if (response.errorCode != 10050)
        {
            if (response.errorCode != 10041)
            {
                needReLogin = true;
            }
        }
		
        if (response.errorCode == 10040)
		{
            //version check wrong
            needReLogin = false;
		}
        else if (response.errorCode == 10015)
		{
            needReLogin = false;
            Debug.Log("[LSNetManager]: "+response.errorCode+" In ReceiveLoginConfirmGameServer");
		}
		
        if (needReLogin)
        {
			// After a success needActivtionCode was already cleared above, so this only resets the
			// input flag on other codes.
			if(ThirdPartyPlatform.needActivtionCode)
			{
				ThirdPartyPlatform.IsInputActivtionCode = false;
            }
			Debug.Log("[LSNetManager]: "+response.errorCode+" In ReceiveLoginConfirmGameServer");
        }
    }
	
	
    /// <summary>
    /// 请求进入游戏
    /// </summary>
    public void RequestEnterGameServer(string ip)
	{
		Debug.LogWarning("[C2GS_LOGIN_GAME_SERVER_REQ]RequestEnterGameServer====================================[Start]");
        // Both branches send the same version list with the PlayerID and the hex session key
        // stored by ReceiveLoginProof.
        if (GameDefines.UpgradCanBeUse)
        {
            string[] versions = new string[]{"1.0.0.10", "1.0.0.1", "0"};
            NetSender.Instance.RequestEnterGameServer(Globals.Instance.MGameDataManager.MActorData.PlayerID,
                Globals.Instance.MGameDataManager.MActorData.SessionKey, versions);
        }
        else
        {
            string[] versions = new string[]{"1.0.0.10", "1.0.0.1", "0"};
            NetSender.Instance.RequestEnterGameServer(Globals.Instance.MGameDataManager.MActorData.PlayerID,
                Globals.Instance.MGameDataManager.MActorData.SessionKey, versions);
        }
		
		Debug.LogWarning("[C2GS_LOGIN_GAME_SERVER_REQ]RequestEnterGameServer====================================[End]");
	}
    #endregion

}
