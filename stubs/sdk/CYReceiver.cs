// Stand-in for the billing SDK's callback receiver.
public class CYReceiver
{
	public static bool PayFailed = false;

	public bool IfGetOrderFinish(string productId, out string orderId)
	{
		orderId = null;
		return false;
	}

	public bool IfPayOrderFinish(string orderId)
	{
		return false;
	}
}
