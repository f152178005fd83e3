/// <summary>Builds and sends the client's requests.</summary>
public class NetSender : Singleton<NetSender>
{
	public void RequestPayAddOrder(string productId, string payChannelId, string channelId)
	{
	}

	public void SendGetPayIsBuy()
	{
	}
}
