/// <summary>
/// The connection state NetManager keeps, set by Connect and ReconnectServer.
/// </summary>
public enum ConnectionState
{
	NotConnect,
	Connected,
	ConnectFailed
}
