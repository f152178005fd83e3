// Replacement for the company framework's bririlin.unity.io.RecordStore: each record is a file
// "rs<store>_<record>.dat" in the save folder (GAME_SAVE_DIR, default save/ here).
using System.IO;

namespace bririlin.unity.io
{
	public class RecordStore
	{
		private readonly int store_;

		private RecordStore(int store)
		{
			store_ = store;
		}

		public static string GetFolder()
		{
			string dir = System.Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
			return string.IsNullOrEmpty(dir) ? "save" : dir;
		}

		private static string GetPath(int store, int rec)
		{
			return Path.Combine(GetFolder(), "rs" + store + "_" + rec + ".dat");
		}

		public static RecordStore OpenRecordStore(int store)
		{
			Directory.CreateDirectory(GetFolder());
			return new RecordStore(store);
		}

		/// <summary>The record's bytes, or null when it was never written.</summary>
		public static byte[] ReadRecord(int store, int rec)
		{
			string path = GetPath(store, rec);
			return File.Exists(path) ? File.ReadAllBytes(path) : null;
		}

		public static void WriteRecord(int store, int rec, byte[] data)
		{
			Directory.CreateDirectory(GetFolder());
			File.WriteAllBytes(GetPath(store, rec), data);
		}

		public void RemoveAllRecord()
		{
			foreach (string path in Directory.GetFiles(GetFolder(), "rs" + store_ + "_*.dat"))
			{
				File.Delete(path);
			}
		}

		public void CloseRecordStore()
		{
		}
	}
}
