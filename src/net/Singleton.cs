/// <summary>One shared instance of T, made on first use.</summary>
public class Singleton<T> where T : class, new()
{
	private static T instance_;

	public static T Instance
	{
		get
		{
			if (instance_ == null)
			{
				instance_ = new T();
			}
			return instance_;
		}
	}
}
