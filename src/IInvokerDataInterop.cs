/*
 * Declares what an invoker sees of its host pipe: a result store keyed by a register ID, the list
 * of intermediate signs, and a subscription that tells an invoker when the result under an ID
 * changes. IInvokerOutputParam describes one output an invoker publishes, including the ID it is
 * registered under.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BELNEZA.Plugin
{
    public enum InputOutputType
    {
        Input,
        Output
    }

    public interface IInvokerOutputParam
    {
        string RegistID { get; }
        string OriginID { get; }
        string InvokerID { get; }
        string InvokerName { get; }
        string Name { get; }
        string TypeName { get; }
        DataCategory Category { get; }
        string Description { get; }
    }
    
    public interface IInvokerDataInterop
    {
        void RegistInvokerResult(string registID, object data);
        object GetInvokerResult(string registID);
        List<IntermediateDataSign> GetIntermediateSigns();
        void RegistDataUpdated(string registID, IInvokeObj invoker);
        void UnRegistDataUpdated(string registID, IInvokeObj invoker);
    }
}
