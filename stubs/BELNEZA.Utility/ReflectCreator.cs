// Stand-in for the maker's utility library BELNEZA.Utility, which can't be had: objects by type name.
using System;

namespace BELNEZA.Utility.Reflection
{
    public static class ReflectCreator
    {
        /// <summary>
        /// 根据程序集限定类型名创建对象
        /// </summary>
        public static T CreateObject<T>(string typeName)
        {
            return (T)Activator.CreateInstance(Type.GetType(typeName, true));
        }
    }
}
