using System.Text.Json.Nodes;
using main;

namespace data
{
	/// <summary>A motion set: the motion used for each motion number (-1 none). A game may
	/// change them; NewGame restores the data.</summary>
	public class MotionSetData
	{
		private readonly int[] source_;
		public int[] motions_;

		public MotionSetData(JsonObject o)
		{
			source_ = AppData.GetInts(o, "motions");
			NewGame();
		}

		public void NewGame()
		{
			motions_ = (int[])source_.Clone();
		}
	}
}
