/*
 * Runs a composite of invokers either once or in a background loop, and acts as its own
 * IInvokerDataInterop. Invokers store results through RegistInvokerResult, and the pipe then
 * notifies every invoker subscribed to that register ID. It also builds and names the intermediate
 * signs from its children's output infos. The flag _isExecuting and the token source _cts are
 * shared by Invoke, Stop and the loop task. Together they keep a single run going at a time and
 * let a loop be cancelled and then started again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using BELNEZA.Utility;

namespace BELNEZA.Plugin
{
    [Serializable]
    public class InvokerPipe : CompositeInvoker, IInvokerDataInterop
    {
        public bool RunAsLoop { get; private set; }
        [NonSerialized]
        private int _isExecuting;
        public bool IsRunning => _isExecuting == 1;
        [NonSerialized]
        private ConcurrentDictionary<string, object> invokerResults = new ConcurrentDictionary<string, object>();
        [NonSerialized]
        private System.Threading.Tasks.Task _task;
        [NonSerialized]
        private List<IntermediateDataSign> _intermediateSigns = new List<IntermediateDataSign>();
        /// <summary>
        /// Register ID mapped to the invokers that receive AfterDataUpdated when a result is stored
        /// under that ID.
        /// </summary>
        private Dictionary<string, List<IInvokeObj>> _registDataUpdate = new Dictionary<string, List<IInvokeObj>>();
        [NonSerialized]
        private bool _needUpdateSign = true;
        /// <summary>
        /// A cancelled source cannot be reset, so Execute replaces it before each new loop.
        /// </summary>
        [NonSerialized]
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private InvokerPipe() { }
        protected InvokerPipe(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            int version = info.GetInt32("InvokerPipe_ver");
            RunAsLoop = info.GetBoolean("run_as_loop");
        }
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            BindInterop(this);
        }
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The deserialization constructor reads back these same keys after the base data.
            info.AddValue("InvokerPipe_ver", 1);
            info.AddValue("run_as_loop", RunAsLoop);
        }
        public override void ReadXml(XmlReader reader)
        {
            // Read first, while the reader is still on the element that carries the attribute.
            RunAsLoop = Convert.ToBoolean(reader.GetAttribute("run_as_loop"));
            base.ReadXml(reader);
            reader.Read();
            // After an XML load, the pipe becomes its children's interop again, as it does after
            // construction and binary deserialization.
            BindInterop(this);
        }
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("run_as_loop", RunAsLoop.ToString());
            base.WriteXml(writer);
        }

        public InvokerPipe(bool runAsLoop)
        {
            RunAsLoop = runAsLoop;
            BindInterop(this);
        }

        public override void Invoke()
        {
            if (!Init())
                return;
            OnInvoke();
        }

        public override void Stop()
        {
            // In loop mode this cancels the token and blocks until the loop and its flag-reset
            // continuation have finished; otherwise it delegates to the composite's Stop.
            if (RunAsLoop && _task != null)
            {
                _cts.Cancel();
                _task.Wait();
                _task = null;
            }
            else
                base.Stop();
        }

        private void OnInvoke()
        {
            // If a run is already active, it is stopped first. Stop's continuation sets the flag
            // back to 0, so the flag is set to 1 again before the new run starts.
            if (Interlocked.CompareExchange(ref _isExecuting, 1, 0) == 1)
            {
                LogHelper.Instance.WarnFormat("管线\"{0}\"正在执行中", Name);
                Stop();
                _isExecuting = 1;
            }
            Execute();
        }

        private void Execute()
        {
            if (RunAsLoop)
            {
                // A source cancelled by an earlier Stop is replaced; without this, the new loop
                // would exit at once.
                if (_cts.IsCancellationRequested)
                    _cts = new CancellationTokenSource();

                // _task holds the continuation rather than the loop, so waiting on it in Stop also
                // covers the flag reset.
                _task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    while (!_cts.IsCancellationRequested)
                    {
                        base.Invoke();
                        Thread.Sleep(10);
                    }
                    // The composite is stopped once after the loop exits, on the loop's own
                    // thread.
                    base.Stop();

                }, _cts.Token).ContinueWith(t =>
                {
                    // The continuation runs whether the loop finishes, faults or is cancelled, so
                    // the flag is always released.
                    _isExecuting = 0;
                });
            }
            else
            {
                base.Invoke();
                // In this mode the run finishes later, so the flag is cleared from the
                // after-executed callback instead of here.
                if (Mode == ExecuteMode.WaitForInterop)
                    BindAfterExecuted(() =>
                    {
                        _isExecuting = 0;
                    });
                else
                    _isExecuting = 0;
            }
        }

        public void RegistInvokerResult(string registID, object data)
        {
            // Any earlier value is replaced. Subscribers are then notified synchronously on the
            // caller's thread, in the order they registered.
            invokerResults.AddOrUpdate(registID, k => data, (k, v) => { return data; });
            List<IInvokeObj> invokers = null;
            if (_registDataUpdate.TryGetValue(registID, out invokers))
            {
                foreach (var item in invokers)
                    item.AfterDataUpdated();
            }
        }

        public object GetInvokerResult(string registID)
        {
            object value = null;
            if (invokerResults.TryGetValue(registID, out value))
                return value;
            // A missing ID and a stored null both give null.
            return null;
        }

        public List<IntermediateDataSign> GetIntermediateSigns()
        {
            // When the flag is clear, the cached list is returned without looking at the outputs
            // again.
            if (!_needUpdateSign)
                return _intermediateSigns;

            List<IInvokerOutputParam> outputInfos = new List<IInvokerOutputParam>();
            GetOutputInfos(outputInfos);

            // 删除过时的数据
            IntermediateDataSign[] toDel = _intermediateSigns.Where(p => !outputInfos.Any(q => q.RegistID == p.GUID)).ToArray();
            for (int i = 0; i < toDel.Length; ++i)
                _intermediateSigns.Remove(toDel[i]);

            for (int i = 0; i < outputInfos.Count; ++i)
            {
                // The name suffix is the 1-based position in outputInfos. If the first of two
                // outputs disappears, the remaining one is renamed from "…输出2" to "…输出1". New
                // signs are appended, so list order can differ from output order.
                var sign = _intermediateSigns.FirstOrDefault(p => p.GUID == outputInfos[i].RegistID);
                if (sign == null)
                {
                    _intermediateSigns.Add(new IntermediateDataSign
                    {
                        Name = string.Format("{0}-输出{1}", outputInfos[i].InvokerName, i + 1),
                        GUID = outputInfos[i].RegistID,
                        GroupName = this.Name,
                        Category = outputInfos[i].Category,
                        InvokerID = outputInfos[i].InvokerID
                    });
                }
                else
                {
                    sign.Name = string.Format("{0}-输出{1}", outputInfos[i].InvokerName, i + 1);
                }
            }
            return _intermediateSigns;
        }

        public int GetInvokerOutputParamPos(string invokerID, string paramRegistID)
        {
            // Returns the index in the intermediate-sign list, or -1 when no sign matches both
            // IDs.
            return GetIntermediateSigns().FindIndex(p => p.InvokerID == invokerID && p.GUID == paramRegistID);
        }

        public void NeedUpdateIntermediateSign()
        {
            _needUpdateSign = true;
        }

        public void RegistDataUpdated(string registID, IInvokeObj invoker)
        {
            List<IInvokeObj> invokers = null;
            if (_registDataUpdate.TryGetValue(registID, out invokers))
            {
                // Repeat subscriptions are ignored, so an invoker receives one AfterDataUpdated
                // per stored result.
                if (invokers.Contains(invoker))
                    return;
                else
                    invokers.Add(invoker);
            }
            else
            {
                _registDataUpdate[registID] = new List<IInvokeObj> { invoker };
            }
        }

        public void UnRegistDataUpdated(string registID, IInvokeObj invoker)
        {
            List<IInvokeObj> invokers = null;
            if (_registDataUpdate.TryGetValue(registID, out invokers))
            {
                // Unknown IDs are ignored; an emptied list stays in the dictionary.
                invokers.Remove(invoker);
            }
        }
    }
}
