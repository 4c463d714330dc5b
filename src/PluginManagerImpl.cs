/*
 * IPluginManager implementation that keeps a list of PluginInfo entries. It saves and loads the
 * whole object through XmlConfigSerializer to Config\Plugins.xml under the module path, with root
 * element "Config" and one "Plugin" element per entry. Adding skips entries whose ID is already
 * present, and removal uses the list's own equality. Load replaces the list only when the file
 * yields a config with a non-null list; otherwise the current list is kept.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BELNEZA.Utility;
using BELNEZA.Utility.Path;
using BELNEZA.Utility.XmlSerialize;

namespace BELNEZA.Plugin
{
    /// <summary>
    /// 插件管理器实现
    /// </summary>
    [XmlRoot("Config")]
    public class PluginManagerImpl : IPluginManager
    {
        /// <summary>
        /// Private field, so XmlSerializer does not write it when this object is saved.
        /// </summary>
        private readonly string CONFIG_FILE = CommonPath.ModulePath() + @"Config\Plugins.xml";

        public PluginManagerImpl()
        {
            // Starts empty so adding and lookups work even before Load or when no file exists.
            Infos = new List<PluginInfo>();
        }

        /// <summary>
        /// 配置文件下的插件信息集合
        /// 需要访问器
        /// </summary>
        [XmlElement("Plugin")]
        public List<PluginInfo> Infos { get; private set; }

        public PluginInfo GetInfo(string pluginId)
        {
            // Returns the first entry with a matching ID, or null if none matches.
            return Infos.FirstOrDefault(p => p.ID == pluginId);
        }

        #region IPluginManager 成员

        /// <summary>
        /// 增加插件信息
        /// </summary>
        public void AddPluginInfo(PluginInfo info)
        {
            if (Infos.Any(p => p.ID == info.ID)) return;

            Infos.Add(info);
        }

        /// <summary>
        /// 添加插件信息
        /// </summary>
        /// <param name="infos">插件信息集合</param>
        public void AddPluginInfo(IList<PluginInfo> infos)
        {
            // The ID filter runs lazily against Infos while it grows. For input [A, B, A] on an
            // empty list, A and B are added and the second A is skipped.
            foreach (PluginInfo p in infos.Where(p => !Infos.Any(q => q.ID == p.ID)))
            {
                Infos.Add(p);
            }
        }

        /// <summary>
        /// 移除插件信息
        /// </summary>
        public void RemovePluginInfo(PluginInfo info)
        {
            Infos.Remove(info);
        }

        /// <summary>
        /// 移除插件信息
        /// </summary>
        public void RemovePluginInfo(IList<PluginInfo> infos)
        {
            // Each entry is removed on its own; entries not present are ignored.
            foreach (PluginInfo info in infos)
            {
                RemovePluginInfo(info);
            }
        }

        /// <summary>
        /// 保存插件设置
        /// </summary>
        public void Save()
        {
            XmlConfigSerializer.SaveConfigFile(this, CONFIG_FILE);
        }

        /// <summary>
        /// 加载插件管理器设置
        /// </summary>
        public void Load()
        {
            // A null result or a null list leaves the current Infos, including any entries added
            // before Load, untouched.
            PluginManagerImpl config = XmlConfigSerializer.LoadConfigFile<PluginManagerImpl>(CONFIG_FILE);
            if (null != config && null != config.Infos)
                Infos = config.Infos;
        }

        #endregion
    }
}
