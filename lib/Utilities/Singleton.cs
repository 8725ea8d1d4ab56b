namespace Utilities
{
    /// <summary>
    /// One instance of T per process, made on first use.
    /// </summary>
    public static class Singleton<T> where T : new()
    {
        private static T _Instance;
        private static readonly object _Lock = new object();

        public static T Instance
        {
            get
            {
                lock (_Lock)
                {
                    if (_Instance == null)
                    {
                        _Instance = new T();
                    }
                    return _Instance;
                }
            }
        }
    }
}
