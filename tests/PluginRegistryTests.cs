/*
 * Tests for plugin discovery and the registry. PluginScanner.ScanDll reads PluginInfo entries from
 * an assembly path, PluginHelper.Instance keeps the global list and saves it for a later
 * PluginManagerImpl, and PluginInfo resolves its ReflectType back to a type and its output
 * parameters. Infos from NewInfo name a type that can't be loaded, so they can be stored but never
 * resolved.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELNEZA.Plugin.Example;
using Microsoft.CSharp;
using Xunit;

namespace BELNEZA.Plugin.Tests
{
    public class PluginRegistryTests
    {
        [Fact]
        public void ScanDll_FindsEnabledPluginsOnly()
        {
            // Only classes with an enabled PluginType attribute are found. DisabledPlugin (Enable
            // = false) and UnmarkedPlugin (no attribute) are skipped, and names are compared after
            // ordering.
            List<PluginInfo> infos = PluginScanner.ScanDll(typeof(Counter).Assembly.Location);

            Assert.Equal(new[] { "等待交互", "计数" }, infos.Select(p => p.Name).OrderBy(p => p));
            PluginInfo info = infos.Single(p => p.Name == "计数");
            Assert.Equal("记录执行与停止次数", info.Description);
            // Host.Info finds entries again by this assembly-qualified ReflectType.
            Assert.Equal(typeof(Counter).AssemblyQualifiedName, info.ReflectType);
            Assert.Equal(typeof(Counter).Assembly.FullName, info.AssemblyName);
        }

        [Fact]
        public void ScanDll_PluginInItsOwnDllOutsideTheProgramFolder_IsFoundAndRuns()
        {
            string dllPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "External.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(dllPath));
            // The plugin is compiled into a fresh temp folder outside the program folder,
            // referencing only IExecuteObj's assembly. It prints the first well sign's name, which
            // is W1 here.
            CompilerParameters parameters = new CompilerParameters(new[] { typeof(IExecuteObj).Assembly.Location }, dllPath);
            CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "[BELNEZA.Plugin.PluginType(Name = \"外部\")] public class External : BELNEZA.Plugin.AbstractExecuteObj {" +
                " public override void DoSetting(string d) { }" +
                " public override void Execute() { System.Console.WriteLine(\"外部插件读到井 \" + DataInterop.GetWellSigns()[0].Name); } }");
            Assert.Empty(compiled.Errors);

            PluginInfo info = Assert.Single(PluginScanner.ScanDll(dllPath));
            InvokerPipe pipe = new InvokerPipe(false);
            pipe.Add(new HostInvoker(info));

            Assert.Contains("外部插件读到井 W1", Host.Output(pipe.Invoke));
        }

        [Fact]
        public void ScanDll_PathThatIsNoAssembly_LogsAndGivesEmptyList()
        {
            // Plain text isn't an assembly. ScanDll logs 解析插件DLL文件 and returns an empty list
            // rather than throwing.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "no assembly");

            List<PluginInfo> infos = null;
            string output = Host.Output(() => infos = PluginScanner.ScanDll(path));

            Assert.Empty(infos);
            Assert.Contains("解析插件DLL文件", output);
        }

        [Fact]
        public void Registry_AddsOnceRemovesAndALaterStartSeesWhatWasSaved()
        {
            IPluginManager manager = PluginHelper.Instance;
            Assert.IsType<PluginManagerImpl>(manager);
            PluginInfo a = NewInfo("A"), b = NewInfo("B"), c = NewInfo("C");

            // Repeated adds of a leave one entry with a's ID, and GetInfo returns the very object
            // that was added.
            manager.AddPluginInfo(a);
            manager.AddPluginInfo(a);
            manager.AddPluginInfo(new List<PluginInfo> { a, b, c });
            Assert.Single(manager.Infos, p => p.ID == a.ID);
            Assert.Same(b, manager.GetInfo(b.ID));

            manager.RemovePluginInfo(c);
            // A fresh PluginManagerImpl sees the saved list after Load. c, removed before saving,
            // is absent.
            manager.Save();

            PluginManagerImpl later = new PluginManagerImpl();
            later.Load();
            Assert.Equal("A", later.GetInfo(a.ID).Name);
            Assert.Equal(b.ReflectType, later.GetInfo(b.ID).ReflectType);
            Assert.Null(later.GetInfo(c.ID));

            manager.RemovePluginInfo(new List<PluginInfo> { a, b });
            Assert.Null(manager.GetInfo(a.ID));
            Assert.Null(manager.GetInfo(b.ID));
        }

        [Fact]
        public void PluginInfo_ResolvesTypeAndOutputParameters()
        {
            // CurveAverage lives in the example assembly. Its one output parameter carries
            // AverageGuid, 平均值 and System.Double.
            PluginInfo info = PluginScanner.ScanDll(typeof(CurveAverage).Assembly.Location).Single(p => p.Name == "曲线平均值");

            Assert.Equal(typeof(CurveAverage), info.GetInstanceType());
            OutputParameterAttribute param = Assert.Single(info.GetOutputParam());
            Assert.Equal(CurveAverage.AverageGuid, param.GUID);
            Assert.Equal("平均值", param.Name);
            Assert.Equal(typeof(double).FullName, param.TypeName);
        }

        [Fact]
        public void PluginInfo_TypeThatCantBeFound_LogsWarningAndGivesNothing()
        {
            PluginInfo info = NewInfo("缺失");

            string output = Host.Output(() =>
            {
                // An unresolvable type gives null and no parameters, with 无法获取插件类型 logged to the
                // console.
                Assert.Null(info.GetInstanceType());
                Assert.Empty(info.GetOutputParam());
            });

            Assert.Contains("无法获取插件类型", output);
        }

        private static PluginInfo NewInfo(string name)
        {
            // Each call gets a new GUID as its ID, so infos never collide in the registry.
            return new PluginInfo { ID = Guid.NewGuid().ToString(), Name = name, ReflectType = "No.Such." + name + ", Nowhere" };
        }
    }
}
