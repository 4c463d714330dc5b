/*
 * Registers the plugin types found in the given DLLs, then either runs every saved pipeline or
 * builds, runs and saves a new one. Because the method returns after running saved pipelines, a
 * new pipeline is built only while none are saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELNEZA.Plugin.Example
{
    /// <summary>
    /// 宿主：扫描并登记插件，组成管线运行并保存；之后的启动加载保存的管线运行
    /// 参数：插件DLL路径（缺省为本程序集）
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no arguments it scans its own assembly, which holds the sample plugins.
            string[] dllPaths = args.Length > 0 ? args : new[] { typeof(Program).Assembly.Location };

            // 扫描插件，登记尚未登记的插件类型
            List<PluginInfo> scanned = dllPaths.SelectMany(PluginScanner.ScanDll).ToList();
            IPluginManager manager = PluginHelper.Instance;
            // Types already registered, compared by ReflectType, are skipped, so repeated runs add
            // no duplicates.
            manager.AddPluginInfo(scanned.Where(p => !manager.Infos.Any(q => q.ReflectType == p.ReflectType)).ToList());
            manager.Save();

            InvokePipeManager pipeManager = InvokePipeManager.Instance;
            if (pipeManager.GetPipes().Count > 0)
            {
                foreach (InvokerPipe saved in pipeManager.GetPipes())
                {
                    Console.WriteLine("运行已保存的管线\"{0}\"", saved.Name);
                    saved.Invoke();
                }
                return;
            }

            InvokerPipe pipe = new InvokerPipe(false) { Name = "示例管线" };
            foreach (PluginInfo info in scanned)
            {
                // Wraps the manager's registered PluginInfo rather than the scanned copy; invokers
                // are added in scan order.
                pipe.Add(new HostInvoker(manager.Infos.First(p => p.ReflectType == info.ReflectType)));
            }

            foreach (IntermediateDataSign sign in pipe.GetIntermediateSigns())
            {
                Console.WriteLine("管线\"{0}\"的中间数据: {1}", pipe.Name, sign.Name);
            }

            pipe.Invoke();

            pipeManager.AddPipe(pipe);
            pipeManager.Save();
            Console.WriteLine("管线已保存到 {0}", InvokePipeManager.CONFIG_FILE);
        }
    }
}
