using System.Text.Json.Nodes;
using main;

namespace data
{
	/// <summary>A battle stage: its length, formation lines, roads {height, start, length},
	/// scenery {object, x, y, h} and the enemy characters.</summary>
	public class StageData
	{
		public const int RANK_SPACE = 40;
		public const int LINE_SPACE = 12;

		public int distance_;
		public int lines_;
		public int[][] roadList_;
		public int[][] objects_;
		public int[] enemies_;

		public StageData(JsonObject o)
		{
			distance_ = AppData.GetInt(o, "distance");
			lines_ = AppData.GetInt(o, "lines");
			roadList_ = GetRows((JsonArray)o["roads"]);
			objects_ = GetRows((JsonArray)o["objects"]);
			enemies_ = AppData.GetInts(o, "enemies");
		}

		private static int[][] GetRows(JsonArray rows)
		{
			int[][] result = new int[rows.Count][];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = AppData.GetInts((JsonArray)rows[i]);
			}
			return result;
		}

		/// <summary>Offset of formation slot (rank xi, line yi): ranks step back from the front
		/// by RANK_SPACE (scaled by percent), lines spread around the middle line.</summary>
		public int[] GetFormationPosition(int xi, int yi, int dir, int lines, bool war, int percent)
		{
			int back = dir == 1 ? -1 : 1;
			return new int[] { back * xi * RANK_SPACE * percent / 100, (yi - lines / 2) * LINE_SPACE };
		}
	}
}
