// Replacement for the Java shim java.util.Vector of the company framework.
namespace java.util
{
	public class Vector
	{
		private readonly System.Collections.Generic.List<object> list_ = new System.Collections.Generic.List<object>();

		public void AddElement(object o)
		{
			list_.Add(o);
		}

		public int Size()
		{
			return list_.Count;
		}

		public object ElementAt(int index)
		{
			return list_[index];
		}

		public void SetElementAt(object o, int index)
		{
			list_[index] = o;
		}

		public object LastElement()
		{
			// An empty list throws ArgumentOutOfRangeException here, where Java's Vector throws
			// NoSuchElementException.
			return list_[list_.Count - 1];
		}

		public void InsertElementAt(object o, int index)
		{
			list_.Insert(index, o);
		}

		public void RemoveAllElements()
		{
			list_.Clear();
		}

		public object FirstElement()
		{
			return list_[0];
		}

		public int IndexOf(object o)
		{
			return list_.IndexOf(o);
		}

		public bool RemoveElement(object o)
		{
			return list_.Remove(o);
		}

		public void RemoveElementAt(int index)
		{
			list_.RemoveAt(index);
		}
	}
}
