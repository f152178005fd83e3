namespace form
{
	/// <summary>The high-score form of a full build. The trial build never opens it; it closes
	/// itself.</summary>
	public class RankForm : MyFormBase
	{
		public RankForm() : base(4)
		{
		}

		public override bool Update()
		{
			return formMan_.Remove(this);
		}
	}
}
