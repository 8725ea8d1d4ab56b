/*
 * Holds one BasicConfig reference that the form reads and replaces through Singleton.
 */
using Utilities;

namespace P3Tools2.Classes
{
    public class BasicConfigInst
    {
        private BasicConfig _BasicConfig;

        public BasicConfig BasicConfig { get { return _BasicConfig; } set { _BasicConfig = value; } }
    }
}
