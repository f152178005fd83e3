// Stand-in for the billing SDK's callback receiver: the server stand-in's answers to orders feed
// it, each with the billing outcome of its payment.
public class CYReceiver
{
	public static bool PayFailed = false;
	/// <summary>The id of the order answered and not yet handed out.</summary>
	private string orderId_;
	private bool paid_;

	public void ReceivePayAddOrder(Packet pak)
	{
		sg.GS2C_Pay_Add_Order_Res order = (sg.GS2C_Pay_Add_Order_Res)pak.m_object;
		orderId_ = order.orderId;
		paid_ = order.paid;
	}

	/// <summary>True once for each order answered.</summary>
	public bool IfGetOrderFinish(string productId, out string orderId)
	{
		orderId = orderId_;
		orderId_ = null;
		return orderId != null;
	}

	/// <summary>A refused payment raises PayFailed each time it is asked about: the native dialog
	/// does not wait, so the title asks again each frame until the player answers.</summary>
	public bool IfPayOrderFinish(string orderId)
	{
		PayFailed = !paid_;
		return paid_;
	}
}
