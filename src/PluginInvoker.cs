/*
 * Wraps one plugin as an invoker: it creates the plugin's execute object on demand by reflection,
 * serves as that object's data source, and relays setup, run, stop and completion callbacks to it.
 * Creation happens lazily in GetExecuteObj, reached from Init, Mode, DoSetting, BindAfterExecuted
 * and AfterDataUpdated; Invoke and Stop act only on an object that already exists. Data requests
 * are routed by sign type. Intermediate results are fetched from the shared Interop and subscribed
 * for update notices, which BeforeRemoved later cancels. Output parameters come from the plugin's
 * attributes and are cached, and serialization stores the plugin ID and, in XML, the cached
 * outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.IO;
using BELNEZA.Utility;
using BELNEZA.Utility.Path;
using System.Xml.Serialization;

namespace BELNEZA.Plugin
{
    [Serializable()]
    public abstract class PluginInvoker : AbstractInvoker, IDataInterop
    {
        protected PluginInvoker()
        {
        }

        protected PluginInvoker(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            int ver = info.GetInt32("PluginInvoker_ver");

            // The plugin is looked up again by its stored ID, so Info is whatever PluginHelper
            // currently returns for that ID.
            Info = PluginHelper.Instance.GetInfo(info.GetString("plugin_id"));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("PluginInvoker_ver", 1);
            info.AddValue("plugin_id", Info?.ID);
        }

        public override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);

            Info = PluginHelper.Instance.GetInfo(reader.GetAttribute("plugin_id"));

            //
            // <output_params>
            //  ....
            // </output_params>
            //
            if (reader.ReadToDescendant("output_params"))
            {
                // Read moves from output_params onto its first child, the element the
                // XmlSerializer expects to start at.
                reader.Read();

                XmlSerializer formatter = new XmlSerializer(typeof(List<ExecuteObjOutputParam>));
                _outputParams = formatter.Deserialize(reader) as List<ExecuteObjOutputParam>;

                //
                //empty element
                //  <output_params />
                //  <output_params></output_params>
                reader.Read();
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);

            writer.WriteAttributeString("plugin_id", Info?.ID);

            // When outputs were never built, nothing is written, and GetOutputParams rebuilds them
            // from the plugin attributes after loading.
            if (null != _outputParams)
            {
                writer.WriteStartElement("output_params");

                XmlSerializer formatter = new XmlSerializer(_outputParams.GetType());
                formatter.Serialize(writer, _outputParams);

                writer.WriteEndElement();
            }
        }

        public PluginInvoker(PluginInfo pluginInfo)
        {
            ChangePlugin(pluginInfo);
        }

        /// <summary>
        /// 更换插件类型
        /// </summary>
        public void ChangePlugin(PluginInfo pluginInfo)
        {
            // 切换插件类型
            this.Info = pluginInfo;
            // 调用器名称沿用插件名称
            this.Name = pluginInfo.Name;

            // 执行器重置
            _instance = null;
            // 输出参数重置
            _outputParams = null;
            // 执行器实例化flag
            _instanceCreated = false;
        }

        public override void GetOutputInfos(List<IInvokerOutputParam> infos)
        {
            infos.AddRange(GetOutputParams());
        }

        public override void DoSetting()
        {
            IExecuteObj instance = GetExecuteObj();
            if (null != instance)
            {
                // The folder is created before the object's own setting step so it has somewhere
                // to save; GetExecuteObj loads settings only when this folder holds files.
                string savePath = GetExecuteSavePath();

                if (!Directory.Exists(savePath))
                {
                    Directory.CreateDirectory(savePath);
                }

                instance.DoSetting(savePath);
            }
        }

        public override void Invoke()
        {
            // Does not create the execute object: if no earlier lazy call created it, or creation
            // failed, nothing runs.
            if (null != _instance)
                _instance.Execute();
        }

        public override void BindAfterExecuted(Action func)
        {
            IExecuteObj instance = GetExecuteObj();
            if (null == instance)
                return;

            // The previous handler is removed before the new one is added. Repeated binding, as a
            // sequential composite does on every run, therefore leaves a single continuation
            // instead of firing several.
            if (null != _postAction)
                instance.AfterExecuted -= _postAction;

            _postAction = () =>
            {
                func();
            };

            instance.AfterExecuted += _postAction;
        }

        public override bool Init()
        {
            // Returns false when the object cannot be created or its Init throws; the exception is
            // logged, not rethrown.
            IExecuteObj instance = GetExecuteObj();
            if (null == instance)
            {
                return false;
            }

            try
            {
                return instance.Init();
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Error("初始化执行器失败！", ex);
                return false;
            }
        }

        public override void Stop()
        {
            if (null != _instance)
                _instance.Stop();
        }

        /// <summary>
        /// 移除之前或者删除之前的操作
        /// </summary>
        public override void BeforeRemoved()
        {
            // 释放所有注册更新事件接收
            foreach (string id in _registDataID)
            {
                // Cancels each update registration made by GetIntermediateData, with this invoker
                // as the listener.
                Interop.UnRegistDataUpdated(id, this);
            }
        }

        /// <summary>
        /// 数据更新后通知执行器
        /// </summary>
        public override void AfterDataUpdated()
        {
            // Forwards the notice to the execute object; base handling runs only when no object
            // could be created.
            IExecuteObj instance = GetExecuteObj();
            if (null != instance)
            {
                instance.DataUpdated();
                return;
            }

            base.AfterDataUpdated();
        }

        #region IDataInterop 接口函数

        /// <summary>
        /// 根据数据签名获取数据
        /// </summary>
        public object GetData(IDataSign sign)
        {
            // DataSource signs go to the subclass, and Intermediate signs are cast and served from
            // the shared interop; any other kind is logged and yields null.
            switch (sign.SignType)
            {
                case DataSignType.DataSource:
                    return GetDataSourceData(sign);
                case DataSignType.Intermediate:
                    return GetIntermediateData(sign as IntermediateDataSign);
                default:
                    LogHelper.Instance.ErrorFormat("不支持的数据标识类型:{0}", sign.SignType);
                    break;
            }

            return null;
        }

        /// <summary>
        /// 注册中间即时参数计算结果
        /// </summary>
        public void RegistIntermediatData(string guid, object data)
        {
            // 判断中间结果是否属于当前插件
            ExecuteObjOutputParam outputParam = (from p in GetOutputParams()
                                                 where p.OriginID == guid
                                                 select p).FirstOrDefault();
            // A result is published only when guid matches the OriginID of one of this plugin's
            // outputs, and then under that output's RegistID; unknown GUIDs are ignored.
            if (null != outputParam)
            {
                Interop.RegistInvokerResult(outputParam.RegistID, data);
            }
        }

        #region private methods

        /// <summary>
        /// 获取即时计算数据
        /// </summary>
        private object GetIntermediateData(IntermediateDataSign sign)
        {
            // 注册进行中间数据更新接收
            if (!_registDataID.Contains(sign.GUID))
            {
                // The list check keeps registration to once per GUID, however often the data is
                // requested.
                _registDataID.Add(sign.GUID);
                Interop.RegistDataUpdated(sign.GUID, this);
            }

            return Interop.GetInvokerResult(sign.GUID);
        }

        #endregion

        #region abstract methods

        /// <summary>
        /// 获取井标识
        /// </summary>
        public abstract List<IWellSign> GetWellSigns();

        /// <summary>
        /// 获取井数据标识
        /// </summary>
        public abstract List<IDataSign> GetWellDataSigns(IWellSign well, DataCategory type);

        /// <summary>
        /// 获取数据库数据
        /// </summary>
        protected abstract object GetDataSourceData(IDataSign sign);

        #endregion

        /// <summary>
        /// 获取所有即时参数标识类型
        /// </summary>
        public List<IntermediateDataSign> GetIntermediateSigns()
        {
            return Interop.GetIntermediateSigns();
        }

        #endregion

        #region private methods

        private List<ExecuteObjOutputParam> GetOutputParams()
        {
            // Built once from the plugin's output attributes, each tagged with this invoker's ID
            // and Name. The cache lasts until ChangePlugin clears it or ReadXml replaces it.
            if (null == _outputParams)
            {
                _outputParams = new List<ExecuteObjOutputParam>();

                OutputParameterAttribute[] attribs = Info.GetOutputParam();
                for (int i = 0; i < attribs.Length; ++i)
                {
                    _outputParams.Add(new ExecuteObjOutputParam(attribs[i], this.ID, this.Name));
                }
            }

            return _outputParams;
        }

        private string GetExecuteSavePath()
        {
            // Example: for ID abc the path is the module path followed by Config\Plugins\abc\, so
            // each invoker keeps its settings in its own folder.
            return string.Format(@"{0}Config\Plugins\{1}\", CommonPath.ModulePath(), ID);
        }

        private IExecuteObj GetExecuteObj()
        {
            if (_instanceCreated)
                return _instance;

            _instance = null;
            // The flag is set before trying, so a failed creation is not retried on later calls;
            // only ChangePlugin clears it.
            _instanceCreated = true;

            try
            {
                _instance = Activator.CreateInstance(Info.GetInstanceType()) as IExecuteObj;
                if (null == _instance)
                {
                    LogHelper.Instance.ErrorFormat("创建执行对象\"{0}\"失败! ID = {1}", Name, Info.ID);
                    return null;
                }

                // 绑定数据交互接口
                _instance.BindDataInterop(this);

                string loadPath = GetExecuteSavePath();

                // 设置文件夹存在且有文件时加载设置
                if (Directory.Exists(loadPath) && Directory.GetFiles(loadPath).Length > 0)
                {
                    // Settings are loaded only after interop is bound, and only from a folder that
                    // exists and holds at least one file.
                    _instance.LoadSettings(loadPath);
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Instance.Error(string.Format(@"执行器实例化失败！ Name = {0} ID = {1}", Name, Info?.ID), ex);
            }

            return _instance;
        }

        #endregion

        #region private members

        /// <summary>
        /// Not serialized; after binary deserialization the outputs are rebuilt lazily from the
        /// plugin attributes.
        /// </summary>
        [NonSerialized()]
        private List<ExecuteObjOutputParam> _outputParams = null;
        [NonSerialized()]
        private IExecuteObj _instance = null;
        private bool _instanceCreated = false;
        private Action _postAction = null;
        /// <summary>
        /// GUIDs this invoker has subscribed to for update notices.
        /// </summary>
        private List<string> _registDataID = new List<string>();

        #endregion

        #region public member

        public PluginInfo Info { get; protected set; }

        #region IInvokerObj member

        public override int TypeID
        {
            get
            {
                return (int)InvokerTypeID.ID_Plugin;
            }
        }

        public override ExecuteMode Mode
        {
            get
            {
                // Reading Mode creates the execute object if needed; base.Mode is the fallback
                // when creation fails.
                IExecuteObj instance = GetExecuteObj();
                return null == instance ? base.Mode : instance.Mode;
            }
        }

        /// <summary>
        /// 是否需要用户设置，由于插件个数较多，一般不直接使用插件管线进行图形化设置
        /// <para> 插件参数较多，需要结合一个组合插件来简化图像化设置操作</para>
        /// </summary>
        public override bool IsSettingNeeded
        {
            get { return true; }
        }
        #endregion

        #endregion
    }
}
