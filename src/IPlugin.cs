/*
 * Declares the plugin model in two layers. IExecuteObj is the plugin-side object: it is bound to
 * an IDataInterop, initialised, configured, executed and stopped, and it raises events around
 * execution. IInvokeObj is the host-side node: it is serializable both in binary form and as XML,
 * reports its outputs, binds to an IInvokerDataInterop and runs. Factories build invokers from a
 * numeric type ID, and a plugin manager keeps, saves and loads PluginInfo records.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Linq.Expressions;

namespace BELNEZA.Plugin
{
    public enum InvokerTypeID { ID_Implemented = 0, ID_Plugin = 1, ID_Composite = 2 }

    public interface IEnabled
    {
        bool Enable { get; }
    }

    /// <summary>
    /// In InvokerPipe, WaitForInterop means a run is not over when Invoke returns, so the pipe
    /// clears its running flag only when the after-executed callback fires.
    /// </summary>
    public enum ExecuteMode { BlockExecute = 0, WaitForInterop = 1 }

    public interface IExecuteObj
    {
        ExecuteMode Mode { get; }
        event Action BeforeExecute;
        event Action AfterExecuted;
        event Action ExecuteFinished;

        void BindDataInterop(IDataInterop dataInterop);
        bool Init();
        void LoadSettings(string loadDirectory);
        void DoSetting(string saveDirectory);
        void Execute();
        void Stop();

        void DataUpdated();
    }

    public interface IInvokeObj : ISerializable, IXmlSerializable
    {
        string ID { get; }
        string Name { get; set; }
        int TypeID { get; }
        ExecuteMode Mode { get; }
        bool IsSettingNeeded { get; }

        void GetOutputInfos(List<IInvokerOutputParam> infos);
      

        void DoSetting();
        void Invoke();
        bool Init();
        void Stop();

        void BindInterop(IInvokerDataInterop invokerInterop);
        void BindAfterExecuted(Action func);

        void AfterDataUpdated();
        void AfterAdded();
        void BeforeRemoved();
    }

    public interface IPluginManager
    {
        List<PluginInfo> Infos { get; }

        PluginInfo GetInfo(string pluginId);

        void AddPluginInfo(PluginInfo info);
        void AddPluginInfo(IList<PluginInfo> infos);
        void RemovePluginInfo(PluginInfo info);
        void RemovePluginInfo(IList<PluginInfo> infos);

        void Save();
        void Load();
    }    

    public interface IInvokerFactory
    {
        IInvokeObj CreateInvoker(int typeID);
    }
}
