using System.Collections.Generic;

// The login and game server's answers, with the fields the client reads.
namespace sg
{
	public class LS2C_Channel_And_Version_Res
	{
		public int errorCode;
		public bool isEnforceUpgrade;
		public string versionDownload = "";
	}

	public class LS2C_Verify_Session_Res
	{
		public int errorCode;
		public int bindFlag;
		public long cuid;
		public string sessionId = "";
		public string dPlayerId = "";
		public string dTypeId = "";
		public string fPlayerId = "";
	}

	public class LS2C_Login_Challenge_Res
	{
		public int errorCode;
		/// <summary>SRP: the server's public value B and the salt.</summary>
		public byte[] b;
		public byte[] salt;
	}

	public class LS2C_Login_Proof_Res
	{
		public int errorCode;
		public bool isNeedActivation;
		/// <summary>SRP: the server's proof.</summary>
		public byte[] m2;
		public long accountID;
		public int playerAvatar;
		public int playerDegree;
		public string playerName = "";
		public List<LoginGameServer> gameServers = new List<LoginGameServer>();

		public class LoginGameServer
		{
			public int serverId;
		}
	}

	public class LS2C_Confirm_Server_Res
	{
		public int errorCode;
	}

	/// <summary>Entering the game server: the price of each good, by goods id.</summary>
	public class GS2C_Enter_Game_Res
	{
		public Dictionary<string, string> goodsPrices = new Dictionary<string, string>();
	}

	/// <summary>An order: its id and the billing outcome.</summary>
	public class GS2C_Pay_Add_Order_Res
	{
		public string orderId;
		public bool paid;
	}

	public class GS2C_Pay_Is_Buy_Res
	{
		public bool isBuy;
	}
}
