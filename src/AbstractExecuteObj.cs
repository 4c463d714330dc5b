/*
 * Base class for execute objects. It gives default no-op lifecycle members: Init returns true, and
 * LoadSettings, Stop and DataUpdated do nothing. It reports a blocking execution mode and exposes
 * three parameterless events, which the matching Do* methods raise. Subclasses must implement
 * DoSetting and Execute. The data interop passed to BindDataInterop is kept for subclasses in the
 * protected DataInterop property.
 */
using System;

namespace BELNEZA.Plugin
{
    public abstract class AbstractExecuteObj : IExecuteObj
    {
        public virtual ExecuteMode Mode
        {
            get { return ExecuteMode.BlockExecute; }
        }

        public event Action BeforeExecute = null;

        public event Action AfterExecuted = null;

        public event Action ExecuteFinished = null;

        /// <summary>
        /// 数据交互接口
        /// </summary>
        protected IDataInterop DataInterop { get; private set; }
                
        /// <summary>
        /// 绑定数据交互接口
        /// </summary>
        public void BindDataInterop(IDataInterop dataInterop)
        {
            // Replaces any interop bound earlier; there is no null check, so passing null clears
            // it.
            this.DataInterop = dataInterop;
        }

        /// <summary>
        /// 执行对象执行之前操作
        /// </summary>
        public void DoBeforeExecute()
        {
            // Raising is skipped when no handler is attached, so calling this with no subscribers
            // does nothing; the two methods below follow the same rule for their events.
            if (null != this.BeforeExecute)
                this.BeforeExecute();
        }

        public void DoAfterExecuted()
        {
            if (null != this.AfterExecuted)
                this.AfterExecuted();
        }

        public void DoExecuteFinished()
        {
            if (null != this.ExecuteFinished)
                this.ExecuteFinished();
        }

        public virtual bool Init()
        {
            return true;
        }

        public virtual void LoadSettings(string loadDirectory)
        {
        }

        public virtual void Stop()
        {
        }

        /// <summary>
        /// 数据被更新
        /// </summary>
        public virtual void DataUpdated()
        {
        }

        protected AbstractExecuteObj()
        {
        }

        /// <summary>
        /// 执行设置
        /// </summary>
        public abstract void DoSetting(string saveDirectory);

        public abstract void Execute();
    }
}
