using System;
using System.IO;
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

        public override void DoSetting(string saveDirectory)
        {
        }

        public override void Execute()
        {
            System.Threading.Interlocked.Increment(ref Executions);
        }
    }

    [PluginType(Name = "停用", Enable = false)]
    public class DisabledPlugin : Counter
    {
    }

    public class UnmarkedPlugin : Counter
    {
    }

    internal static class Host
    {
        /// <summary>
        /// 控制台输出（含日志）
        /// </summary>
        public static string Output(Action action)
        {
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
