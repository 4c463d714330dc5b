/*
 * Loads one DLL by path and builds a PluginInfo for each type that implements IExecuteObj and
 * carries an enabled PluginTypeAttribute. Any failure is logged, and the infos gathered before it
 * are returned.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using BELNEZA.Utility;

namespace BELNEZA.Plugin
{
    public class PluginScanner
    {
        public static List<PluginInfo> ScanDll(string dllPath)
        {
            List<PluginInfo> infos = new List<PluginInfo>();
            try
            {
                Assembly asm = Assembly.LoadFile(dllPath);
                Type[] types = asm.GetTypes();
                foreach (Type item in types)
                {
                    // 需要是IExecuteObj
                    Type[] interfaces = item.GetInterfaces();
                    // GetInterfaces includes interfaces inherited from base types, so a class that
                    // implements IExecuteObj only through its base also qualifies.
                    if (!interfaces.Any(p => p == typeof(IExecuteObj)))
                        continue;

                    // 需要打上Enable特性
                    PluginTypeAttribute attr = GetEnableAttribute<PluginTypeAttribute>(item);
                    if (attr == null)
                        continue;

                    infos.Add(new PluginInfo()
                    {
                        ID = Guid.NewGuid().ToString(),
                        Name = attr.Name,
                        Description = attr.Description,
                        ReflectType = item.AssemblyQualifiedName,
                        AssemblyName = asm.FullName,
                    });
                }
                return infos;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Error($"解析插件DLL文件\"{dllPath}\"失败！", ex);
                return infos;
            }
        }
        /// <summary>
        /// Returns the first attribute of type T on the type itself whose Enable is true.
        /// Base-class attributes are not searched, and the result is null when there is none or all
        /// are disabled.
        /// </summary>
        private static T GetEnableAttribute<T>(ICustomAttributeProvider t) where T : class, IEnabled
        {
            object[] attrs = t.GetCustomAttributes(typeof(T), false);
            if (attrs.Length == 0)
                return null;
            foreach (IEnabled item in attrs)
            {
                if (item.Enable)
                    return item as T;
            }
            return null;
        }
    }
}
