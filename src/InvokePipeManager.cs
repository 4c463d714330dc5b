/*
 * Keeps an in-memory list of InvokerPipe objects behind a static instance and persists it with
 * XmlSerializer to Config\pipes.xml under the module path. Construction loads the file; if it is
 * missing or cannot be parsed, an empty list is used. Adding ignores a pipe whose ID is already
 * present, lookups match by ID, and changes reach disk only when Save is called.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using BELNEZA.Utility;
using BELNEZA.Utility.Path;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace BELNEZA.Plugin
{
    /// <summary>
    /// 插件管线，从全局插件管理器中维护的插件列表中生成一个独立的插件列表
    /// 目前先用于保存流程设计器中设置的在线处理数据结构
    /// </summary>
    public class InvokePipeManager
    {
        public static readonly string CONFIG_FILE = CommonPath.ModulePath() + @"Config\pipes.xml";

        /// <summary>
        /// 单例
        /// </summary>
        public static InvokePipeManager Instance = new InvokePipeManager();

        private List<InvokerPipe> Pipes { get; set; }

        /// <summary>
        /// 建构函数
        /// </summary>
        public InvokePipeManager()
        {
            // Load leaves Pipes null when the file is absent or parsing throws, or when the
            // as-cast fails, which is what the following null check handles.
            Load();

            // 加载失败，新建
            if (null == Pipes)
            {
                Pipes = new List<InvokerPipe>();
            }
        }

        public void AddPipe(InvokerPipe pipe)
        {
            // 存在则不添加(ID相同一个意思)
            if (Pipes.Any(p => p.ID == pipe.ID)) return;

            Pipes.Add(pipe);
        }

        public void RemovePipe(InvokerPipe pipe)
        {
            // Removes the first element equal to pipe; nothing happens if it is not in the list.
            Pipes.Remove(pipe);
        }

        /// <summary>
        /// 根据ID获取管线
        /// </summary>
        public InvokerPipe GetPipe(string pipeID)
        {
            // Returns null when no pipe has the given ID.
            return Pipes.FirstOrDefault(p => p.ID == pipeID);
        }

        public ReadOnlyCollection<InvokerPipe> GetPipes()
        {
            // The wrapper is a view over the live list, so later AddPipe and RemovePipe calls show
            // through it, but callers cannot modify the list through it.
            return Pipes.AsReadOnly();
        }

        /// <summary>
        /// 保存
        /// </summary>
        public void Save()
        {
            // FileMode.Create overwrites any existing file. The FileStream is opened outside the
            // try, so failures opening the file propagate, while serialization errors are only
            // logged.
            using (FileStream fs = new FileStream(CONFIG_FILE, FileMode.Create))
            {
                try
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<InvokerPipe>));
                    xmlSerializer.Serialize(fs, Pipes);
                }
                catch (System.Exception ex)
                {
                    LogHelper.Instance.Error("保存管线管理配置文件失败！", ex);
                }
            }
        }

        public void Load()
        {
            // 配置文件不存在
            if (!File.Exists(CONFIG_FILE))
                return;

            using (FileStream fs = new FileStream(CONFIG_FILE, FileMode.OpenOrCreate))
            {
                try
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<InvokerPipe>));
                    // If Deserialize throws, the catch leaves Pipes at its previous value, which
                    // is null during construction.
                    Pipes = xmlSerializer.Deserialize(fs) as List<InvokerPipe>;
                }
                catch (System.Exception ex)
                {
                    LogHelper.Instance.Error("解析管线管理配置文件失败！", ex);
                }
            }
        }
    }
}
