using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace BELNEZA.Plugin.Tests
{
    public class PluginRegistryTests
    {
        [Fact]
        public void ScanDll_FindsEnabledPluginsOnly()
        {
            List<PluginInfo> infos = PluginScanner.ScanDll(typeof(Counter).Assembly.Location);

            PluginInfo info = Assert.Single(infos);
            Assert.Equal("计数", info.Name);
            Assert.Equal("记录执行与停止次数", info.Description);
            Assert.Equal(typeof(Counter).AssemblyQualifiedName, info.ReflectType);
            Assert.Equal(typeof(Counter).Assembly.FullName, info.AssemblyName);
        }

        [Fact]
        public void ScanDll_PathThatIsNoAssembly_LogsAndGivesEmptyList()
        {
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

            manager.AddPluginInfo(a);
            manager.AddPluginInfo(a);
            manager.AddPluginInfo(new List<PluginInfo> { a, b, c });
            Assert.Single(manager.Infos, p => p.ID == a.ID);
            Assert.Same(b, manager.GetInfo(b.ID));

            manager.RemovePluginInfo(c);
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
            PluginInfo info = PluginScanner.ScanDll(typeof(Counter).Assembly.Location).Single();

            Assert.Equal(typeof(Counter), info.GetInstanceType());
            Assert.Empty(info.GetOutputParam());
        }

        [Fact]
        public void PluginInfo_TypeThatCantBeFound_LogsWarningAndGivesNothing()
        {
            PluginInfo info = NewInfo("缺失");

            string output = Host.Output(() =>
            {
                Assert.Null(info.GetInstanceType());
                Assert.Empty(info.GetOutputParam());
            });

            Assert.Contains("无法获取插件类型", output);
        }

        private static PluginInfo NewInfo(string name)
        {
            return new PluginInfo { ID = Guid.NewGuid().ToString(), Name = name, ReflectType = "No.Such." + name + ", Nowhere" };
        }
    }
}
