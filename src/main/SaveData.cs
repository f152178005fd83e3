using java.io;
using bririlin.unity.util;

namespace main
{
	/// <summary>A save: int slots, string slots and byte tables. The system save and the game
	/// saves share this shape.</summary>
	public class SaveData
	{
		public int[] ints;
		public string[] strs;
		public byte[][] bins;

		public SaveData(int intNum, int strNum, int[] binSizes)
		{
			ints = new int[intNum];
			strs = new string[strNum];
			for (int i = 0; i < strNum; i++)
			{
				strs[i] = string.Empty;
			}
			bins = new byte[binSizes.Length][];
			for (int i = 0; i < binSizes.Length; i++)
			{
				bins[i] = new byte[binSizes[i]];
			}
		}

		public void Serialize(OutputStream os)
		{
			StreamUtil.WriteInt(os, ints.Length);
			foreach (int v in ints)
			{
				StreamUtil.WriteInt(os, v);
			}
			StreamUtil.WriteInt(os, strs.Length);
			foreach (string s in strs)
			{
				StreamUtil.WriteString(os, s);
			}
			StreamUtil.WriteInt(os, bins.Length);
			foreach (byte[] bin in bins)
			{
				StreamUtil.WriteInt(os, bin.Length);
				foreach (byte b in bin)
				{
					StreamUtil.WriteByte(os, (sbyte)b);
				}
			}
		}

		/// <summary>Reads what Serialize wrote; a table saved shorter than now keeps its tail.</summary>
		public void Deserialize(InputStream input)
		{
			int n = StreamUtil.ReadInt(input);
			for (int i = 0; i < n; i++)
			{
				ints[i] = StreamUtil.ReadInt(input);
			}
			n = StreamUtil.ReadInt(input);
			for (int i = 0; i < n; i++)
			{
				strs[i] = StreamUtil.ReadString(input);
			}
			n = StreamUtil.ReadInt(input);
			for (int i = 0; i < n; i++)
			{
				int size = StreamUtil.ReadInt(input);
				for (int j = 0; j < size; j++)
				{
					bins[i][j] = (byte)StreamUtil.ReadByte(input);
				}
			}
		}
	}
}
