namespace surface
{
	/// <summary>The on-screen pad.</summary>
	public class GamePad
	{
		/// <summary>Whether the pad shows the version.</summary>
		public static bool versionVisible_;
	}
}
