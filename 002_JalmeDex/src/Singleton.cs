/// <summary>
/// Lazy generic singleton: the first read of Instance builds a T with its parameterless
/// constructor, and every later read returns that same object.
/// </summary>
public class Singleton<T> where T : new()
{
    private static T s_instance;

    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new T();
            }

            return s_instance;
        }
    }
}
