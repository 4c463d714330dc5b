/*
 * Provides a lazily created, process-wide IInvokerFactory. Its concrete type name comes from the
 * "IInvokerFactory" app setting and is instantiated through ReflectCreator on first access to
 * Instance, using double-checked locking.
 */
using System.Configuration;
using BELNEZA.Utility.Reflection;

namespace BELNEZA.Plugin
{
    /// <summary>
    /// 插件类型帮助类
    /// </summary>
    public static class InvokerHelper
    {
        public static IInvokerFactory Instance
        {
            get
            {
                //---------------------------------
                // 单例只能使用这个方式，否则构造函数
                // 会出现循环使用颠倒，使用了未初始化完成的对象
                //---------------------------------------------
                if (null == _instance)
                {
                    // Only one thread creates the factory. The inner null check is needed because
                    // another thread may have created it while this one waited for the lock.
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

        private static IInvokerFactory CreateInstance()
        {
            // The app setting's value is passed straight to ReflectCreator with no check of its
            // own.
            return ReflectCreator.CreateObject<IInvokerFactory>(ConfigurationManager.AppSettings["IInvokerFactory"]);
        }

        #endregion

        #region private members

        private static object _lockObject = new object();
        private static IInvokerFactory _instance = null; 

        #endregion
    }
}
