/*
 * Base class for invokers, leaving only Invoke abstract. Each new instance gets a fresh GUID
 * string as its ID; it also holds a settable Name and the bound data interop. Settings,
 * initialization, lifecycle and output-info hooks default to no-ops. ID and Name round-trip
 * through binary serialization (with a version entry) and through XML attributes, so a
 * deserialized invoker keeps the ID it was saved with. GetObjectData, ReadXml and WriteXml are
 * virtual, so subclasses can add their own fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BELNEZA.Plugin
{
    [Serializable()]
    public abstract class AbstractInvoker : IInvokeObj, ISerializable, IXmlSerializable
    {
        /// <summary>
        /// constructor for deserializing
        /// </summary>
        protected AbstractInvoker(SerializationInfo info, StreamingContext context)
        {
            // The version is read but not otherwise used; GetInt32 still throws
            // SerializationException if the entry is absent, so the key must match the one
            // GetObjectData writes.
            int ver = info.GetInt32("AbstractInvoker_ver");

            // This constructor does not chain to the parameterless one, so no new GUID is made
            // here and ID comes only from the stream.
            ID = info.GetString("id");
            Name = info.GetString("name");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes version 1 together with the same "id" and "name" keys that the
            // deserialization constructor reads; the key names must stay in sync.
            info.AddValue("AbstractInvoker_ver", 1);

            info.AddValue("id", ID);
            info.AddValue("name", Name);
        }

        /// <summary>
        /// xml序列化接口
        /// </summary>
        public virtual XmlSchema GetSchema()
        {
            return null;
        }

        public virtual void ReadXml(XmlReader reader)
        {
            // GetAttribute returns null for a missing attribute, so an element without an id
            // leaves ID null.
            ID = reader.GetAttribute("id");
            Name = reader.GetAttribute("name");
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("id", this.ID);
            writer.WriteAttributeString("name", this.Name);
        }

        public AbstractInvoker()
        {
            // Each new invoker gets a distinct ID in the hyphenated 36-character Guid format;
            // serialized copies restore the saved ID instead.
            this.ID = Guid.NewGuid().ToString();
        }

        public virtual void DoSetting()
        {
        }

        public virtual void GetOutputInfos(List<IInvokerOutputParam> infos)
        {
        }

        public virtual bool Init()
        {
            return true;
        }

        public virtual void Stop()
        {
        }
        
        /// <summary>
        /// 绑定数据交互接口
        /// </summary>
        public virtual void BindInterop(IInvokerDataInterop invokerInterop)
        {
            // Interop has a private setter, and this is the only place in the class that assigns
            // it.
            this.Interop = invokerInterop;
        }

        public virtual void BindAfterExecuted(Action func)
        {
        }
                
        /// <summary>
        /// 是否需要设置
        /// </summary>
        public virtual bool IsSettingNeeded
        {
            get { return false; }
        }

        /// <summary>
        /// 任一插件初始化影响输入数据后，参数绑定数据接口后调用
        /// </summary>
        public virtual void AfterDataUpdated()
        {
        }

        /// <summary>
        /// 添加到调用器后的操作
        /// </summary>
        public virtual void AfterAdded()
        {
        }

        /// <summary>
        /// 移除之前或者删除之前的操作
        /// </summary>
        public virtual void BeforeRemoved()
        {
        }

        public abstract void Invoke();
        
        /// <summary>
        /// Id
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public virtual int TypeID
        {
            // Default type id; subclasses can override it to report another InvokerTypeID value.
            get { return (int)InvokerTypeID.ID_Implemented; }
        }

        /// <summary>
        /// 数据交互接口
        /// </summary>
        public IInvokerDataInterop Interop { get; private set; }

        /// <summary>
        /// 调用器所需执行器的执行策略
        /// 0: 阻塞等待执行完毕
        /// 1: 执行完毕后立即返回
        /// 定义这个policy的场景：
        /// 执行器可以响应外界的交互（交互指的是外界和执行器的交流），但是执行器执行必须有
        /// 对方的交互发起，而不是执行器主动发起交互（这样有交互顺序问题）
        /// </summary>
        public virtual ExecuteMode Mode
        {
            get
            {
                // The default is policy 0 from the summary above: block until execution completes.
                return ExecuteMode.BlockExecute;
            }
        }
    }
}
