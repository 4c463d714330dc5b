/*
 * Groups child invokers into one invoker that runs them either all at once or one after another.
 * It also forwards setup, stop, data binding and output queries to every child. In sequential mode
 * each child is invoked in list order, and a child whose mode is WaitForInterop pauses the chain
 * until it reports completion through the callback bound to it. AfterExecuted fires once the end
 * of the list is reached. Children added through Add, Insert or Replace are bound to the current
 * Interop, and BindInterop rebinds all of them later. The child list round-trips through binary
 * serialization and through an invokers XML element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using BELNEZA.Utility;

namespace BELNEZA.Plugin
{
    [Serializable()]
    public class CompositeInvoker : AbstractInvoker
    {
        /// <summary>
        /// Ordered child list: it is the execution order in sequential mode and the order written
        /// to XML. The default constructor creates it, the deserializing constructor reads it back,
        /// and ReadXml appends to it.
        /// </summary>
        private List<IInvokeObj> _invokers = null;

        /// <summary>
        /// Holds the mode of the child most recently invoked in sequential mode, so Mode reflects
        /// where the chain last paused; it is not serialized.
        /// </summary>
        [NonSerialized()]
        private ExecuteMode _executeMode = ExecuteMode.BlockExecute;

        public override int TypeID
        {
            get
            {
                return (int)InvokerTypeID.ID_Composite;
            }
        }

        /// <summary>
        /// 调用器是否异步调用执行
        /// </summary>
        public bool IsAsync { get; set; }

        /// <summary>
        /// 调用器所需执行器的执行策略
        /// 0: 阻塞等待执行完毕
        /// 1: 执行完毕后立即返回
        /// 定义这个policy的场景：
        /// 执行器可以响应外界的交互（交互指的是外界和执行器的交流），但是执行器执行必须有
        /// 对方的交互发起，而不是执行器主动发起交互（这样有交互顺序问题）
        /// </summary>
        public override ExecuteMode Mode
        {
            get { return _executeMode; }
        }

        /// <summary>
        /// Raised when sequential execution passes the last child, either directly or from a
        /// waiting child's completion callback; the parallel path never raises it.
        /// </summary>
        public event Action AfterExecuted;

        /// <summary>
        /// constructor for deserializing
        /// </summary>
        protected CompositeInvoker(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Keys read here must match those written by GetObjectData.
            int ver = info.GetInt32("CompositeInvoker_ver");

            IsAsync = info.GetBoolean("is_async");

            _invokers = info.GetValue("invokers", typeof(List<IInvokeObj>)) as List<IInvokeObj>;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("CompositeInvoker_ver", 1);
            info.AddValue("is_async", IsAsync);
            info.AddValue("invokers", _invokers);
        }

        public override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);

            // Convert.ToBoolean yields false when the attribute is absent and throws on text other
            // than True or False.
            IsAsync = Convert.ToBoolean(reader.GetAttribute("is_async"));
            
            reader.ReadToDescendant("invokers");
            
            int count = 0;
            // Children are read only when invoker_num parses to a positive number; after that,
            // every invoker sibling is read whatever the count says.
            if (int.TryParse(reader.GetAttribute("invoker_num"), out count) && count > 0)
            {
                if (reader.ReadToDescendant("invoker"))
                {
                    do
                    {
                        int type;
                        if (int.TryParse(reader.GetAttribute("invoker_typeid"), out type))
                        {
                            // The type id written by WriteXml picks the concrete invoker. Entries
                            // whose id does not parse, or for which no invoker is created, are
                            // skipped and drop out of the list.
                            IInvokeObj obj = InvokerHelper.Instance.CreateInvoker(type);
                            if (null != obj)
                            {
                                obj.ReadXml(reader);
                                _invokers.Add(obj);
                            }
                        }
                    } while (reader.ReadToNextSibling("invoker"));
                }    
            }

            //
            // empty element
            // <invokers />
            //
            reader.Read();
        }

        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            
            writer.WriteAttributeString("is_async", IsAsync.ToString());

            writer.WriteStartElement("invokers");

            writer.WriteAttributeString("invoker_num", _invokers.Count.ToString());
            
            for (int i = 0; i < _invokers.Count; ++i)
            {
                writer.WriteStartElement("invoker");

                // The type id is written first so ReadXml can create the right invoker before
                // handing it the reader; the child's WriteXml then fills the same invoker element.
                writer.WriteAttributeString("invoker_typeid", _invokers[i].TypeID.ToString());
                _invokers[i].WriteXml(writer);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        public CompositeInvoker()
        {
            IsAsync = false;
            _invokers = new List<IInvokeObj>();
        }

        public override void GetOutputInfos(List<IInvokerOutputParam> infos)
        {
            for (int i = 0; i < _invokers.Count; ++i)
            {
                _invokers[i].GetOutputInfos(infos);
            }
        }

        /// <summary>
        /// Exceptions raised while starting the run are logged with this invoker's name instead of
        /// propagating; work resumed later from a waiting child's callback runs outside this try
        /// block.
        /// </summary>
        public override void Invoke()
        {
            try
            {
                DoInvoker();
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Error(string.Format("插件\"{0}\"执行失败！", this.Name), ex);
            }
        }

        public override void Stop()
        {
            foreach (IInvokeObj invoker in _invokers)
            {
                invoker.Stop();
            }
        }

        /// <summary>
        /// Every child is initialized even after an earlier failure, and the result is false if any
        /// child failed; an empty list returns true.
        /// </summary>
        public override bool Init()
        {
            bool initSuccess = true;
            foreach (IInvokeObj invoker in _invokers)
            {
                if (!invoker.Init())
                    initSuccess = false;
            }

            return initSuccess;
        }

        /// <summary>
        /// The child is bound to the current Interop before AfterAdded runs, so that hook runs with
        /// interop already in place.
        /// </summary>
        public void Add(IInvokeObj invoker)
        {
            _invokers.Add(invoker);

            // 绑定数据交互
            invoker.BindInterop(this.Interop);

            // 添加了插件后的处理
            invoker.AfterAdded();
        }

        /// <summary>
        /// The position follows List.Insert rules, 0 to Count inclusive; only interop binding is
        /// done here, without AfterAdded.
        /// </summary>
        public void Insert(int pos, IInvokeObj invoker)
        {
            _invokers.Insert(pos, invoker);
            invoker.BindInterop(this.Interop);
        }

        public void Remove(IInvokeObj invoker)
        {
            // 移除之前或者删除之前的操作
            invoker.BeforeRemoved();

            _invokers.Remove(invoker);
        }

        /// <summary>
        /// Nothing happens when oldInvoker is not in the list; otherwise the new invoker takes the
        /// same position, keeping execution order.
        /// </summary>
        public void Replace(IInvokeObj oldInvoker, IInvokeObj newInvoker)
        {
            int pos = _invokers.IndexOf(oldInvoker);
            if (-1 != pos)
            {
                // 移除之前或者删除之前的操作
                oldInvoker.BeforeRemoved();

                _invokers[pos] = newInvoker;
                newInvoker.BindInterop(this.Interop);

                // 添加了插件后的处理
                newInvoker.AfterAdded();
            }
        }

        #region private member

        /// <summary>
        /// In parallel mode, null entries are skipped, child modes are not consulted, and
        /// Parallel.ForEach returns once every child's Invoke has returned.
        /// </summary>
        private void DoInvoker()
        {
            if (IsAsync)
            {
                Parallel.ForEach(_invokers, (IInvokeObj invoker) =>
                {
                    if (null != invoker)
                        invoker.Invoke();
                });
            }
            else
            {
                SyncExecuteInvoker(0);
            }
        }

        /// <summary>
        /// Walks the list recursively from pos. Example with three children where only the second
        /// is WaitForInterop: child 0 runs and recursion moves to 1. Child 1 runs, gets a callback
        /// bound, and the call returns. When child 1 signals completion, the callback runs with pos
        /// 2 and child 2 runs; pos + 1 then equals Count, so AfterExecuted fires. With an empty
        /// list the first check fires AfterExecuted at once.
        /// </summary>
        private void SyncExecuteInvoker(int pos)
        {    
            if (pos >= _invokers.Count)
            {
                // 已达到最大调用器索引（最后一个调用器等待交互后执行完毕）
                if (null != AfterExecuted)
                    AfterExecuted();
                return;
            }

            IInvokeObj invoker = _invokers[pos];
            invoker.Invoke();
            
            // 获取插件的执行策略
            _executeMode = invoker.Mode;
            // The callback is bound only after Invoke has returned, so the child must signal
            // completion after that point for the chain to continue.
            if (_executeMode == ExecuteMode.WaitForInterop)
            {
                invoker.BindAfterExecuted(() => {
                    // 绑定之后统一执行需要执行完毕后执行的函数
                    SyncExecuteInvoker(pos + 1);
                });
            }
            // 未达到最大调用器索引
            else if( pos + 1 < _invokers.Count)
            {
                SyncExecuteInvoker(pos + 1);
            }
            // 已达到最大调用器索引
            else if (null != AfterExecuted)
                AfterExecuted();
        }

        #endregion

        /// <summary>
        /// 获取调用器调用列表，调用列表为只读
        /// </summary>
        public ReadOnlyCollection<IInvokeObj> GetInvokers()
        {
            return _invokers.AsReadOnly();
        }

        public override void BindInterop(IInvokerDataInterop invokerInterop)
        {
            base.BindInterop(invokerInterop);

            // Propagates the interop to every existing child after the base call.
            foreach (IInvokeObj obj in _invokers)
            {
                obj.BindInterop(invokerInterop);
            }
        }

        public override void BindAfterExecuted(Action func)
        {
            // Assigning the event replaces any earlier subscribers, so only the latest func runs.
            // A parent composite uses this to resume its own chain after this composite's last
            // child finishes.
            this.AfterExecuted = () => {
                func();
            };
        }

    }
}
