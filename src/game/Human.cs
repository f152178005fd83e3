using bririlin.unity.util;
using data;
using main;

namespace game
{
	/// <summary>A villager. States: 0 free, 1 back from recreation, 2 at work, 5 at home.</summary>
	public class Human
	{
		public int kind_;
		public int characterIndex_;
		public int state_;
		public Building house_;
		public Building workshop_;
		public Building visit_;
		/// <summary>Destinations still to walk to, and queued commands.</summary>
		public FastVector queue_ = new FastVector();
		public FastVector script_ = new FastVector();

		public Human(int kind, int characterIndex)
		{
			kind_ = kind;
			characterIndex_ = characterIndex;
		}

		public Character GetCharacter()
		{
			return AppData.GetInstance().characters_[characterIndex_];
		}

		public void ChangeState(int state)
		{
			state_ = state;
		}

		public void ClearQueue()
		{
			queue_.RemoveAllElements();
		}

		public void ClearScript()
		{
			script_.RemoveAllElements();
		}

		public void ReturnHome()
		{
			ClearQueue();
			ChangeState(house_ != null ? 5 : 0);
		}
	}
}
