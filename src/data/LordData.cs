namespace data
{
	/// <summary>A side of a battle.</summary>
	public class LordData
	{
		public static string[] SOLDIERTYPENAMES = { "足軽", "騎馬", "弓", "水軍" };
		public string name_;

		public LordData(string name)
		{
			name_ = name;
		}
	}
}
