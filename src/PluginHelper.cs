/*
 * Provides a lazily created, process-wide IPluginManager. Its type name comes from the
 * "IPluginManager" app setting and is built through ReflectCreator with double-checked locking,
 * and Load is called on it once before it is returned.
 */
using System.Configuration;
using BELNEZA.Utility.Reflection;

namespace BELNEZA.Plugin
{
    /// <summary>
    /// 插件帮助类
    /// </summary>
    public static class PluginHelper
    {
        public static IPluginManager Instance
        {
            get
            {                
                if (null == _instance)
                {
                    // The second null check inside the lock stops a thread that waited here from
                    // creating and loading a second manager.
                    lock (_lockObject)
                    {
                        if (null == _instance)
                        {
                            _instance = CreateInstance();
                        }
                    }
                }

                return _instance;
            }
        }

        #region private methods

        private static IPluginManager CreateInstance()
        {
            IPluginManager manager =
                ReflectCreator.CreateObject<IPluginManager>(ConfigurationManager.AppSettings["IPluginManager"]);
            // Load runs inside the lock and before the manager is assigned to _instance, so
            // Instance never hands out a manager that has not been loaded.
            manager.Load();

            return manager;
        }

        #endregion

        #region private members

        private static object _lockObject = new object();
        private static IPluginManager _instance = null;

        #endregion
    }
}
