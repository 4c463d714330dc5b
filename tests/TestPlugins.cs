/*
 * Test plugins, and the Host helper that the other test files use to register and run them.
 * Counter counts Execute and Stop calls in static fields updated with Interlocked, since loop
 * pipes keep executing after Invoke returns. Waiter adds WaitForInterop mode and keeps the last
 * instance so a test can end its wait. The disabled and unmarked classes exist for ScanDll to
 * skip.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BELNEZA.Plugin.Example;
using Xunit;

// 插件注册表、配置文件和控制台输出是全局的，测试依次执行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BELNEZA.Plugin.Tests
{
    /// <summary>
    /// 测试插件：记录执行与停止次数
    /// </summary>
    [PluginType(Name = "计数", Description = "记录执行与停止次数")]
    public class Counter : AbstractExecuteObj
    {
        public static int Executions;
        public static int Stops;

        public override void DoSetting(string saveDirectory)
        {
        }

        public override void Execute()
        {
            Interlocked.Increment(ref Executions);
        }

        public override void Stop()
        {
            Interlocked.Increment(ref Stops);
        }
    }

    /// <summary>
    /// 测试插件：执行后等待交互，测试调用DoAfterExecuted结束
    /// </summary>
    [PluginType(Name = "等待交互")]
    public class Waiter : Counter
    {
        /// <summary>
        /// Each new Waiter overwrites Current, so tests reach only the most recently created
        /// instance.
        /// </summary>
        public static Waiter Current;

        public Waiter()
        {
            Current = this;
        }

        public override ExecuteMode Mode
        {
            get { return ExecuteMode.WaitForInterop; }
        }
    }

    [PluginType(Name = "停用", Enable = false)]
    public class DisabledPlugin : Counter
    {
    }

    public class UnmarkedPlugin : Counter
    {
    }

    /// <summary>
    /// 宿主的做法：登记插件，用宿主的调用器运行
    /// </summary>
    internal static class Host
    {
        public static PluginInfo Info<T>()
        {
            string reflectType = typeof(T).AssemblyQualifiedName;
            // The first request scans T's assembly and registers the one matching info. Later
            // requests reuse it, and after a removal it is scanned and added again.
            PluginInfo info = PluginHelper.Instance.Infos.FirstOrDefault(p => p.ReflectType == reflectType);
            if (null == info)
            {
                info = PluginScanner.ScanDll(typeof(T).Assembly.Location).Single(p => p.ReflectType == reflectType);
                PluginHelper.Instance.AddPluginInfo(info);
            }
            return info;
        }

        public static HostInvoker Invoker<T>()
        {
            return new HostInvoker(Info<T>());
        }

        /// <summary>
        /// 控制台输出（含日志）
        /// </summary>
        public static string Output(Action action)
        {
            // The previous writer is restored in finally, so a failing assertion doesn't leave the
            // console redirected. Log lines written to the console are captured too.
            TextWriter console = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return writer.ToString();
        }
    }
}
