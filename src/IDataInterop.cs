/*
 * Declares the contracts through which a plugin reads well data: it lists wells, lists a well's
 * data signs for one category, lists intermediate signs, fetches the data behind a sign and
 * registers intermediate data under a guid. Well and data signs are both serializable and
 * equatable, so they can be stored and compared.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BELNEZA.Plugin
{
    public enum DataCategory
    {
        Curve,
        Customize
    }

    public interface IWellSign : ISerializable, System.IEquatable<IWellSign>
    {
        string Name { get; }
    }

    public interface IDataSign : ISerializable, System.IEquatable<IDataSign>
    {
        string Name { get; }
        string GroupName { get; }
        DataCategory Category { get; }
        DataSignType SignType { get; }
    }

    public enum DataSignType
    {
        DataSource,
        Intermediate
    }

    public interface IDataInterop
    {
        List<IWellSign> GetWellSigns();
        List<IDataSign> GetWellDataSigns(IWellSign well, DataCategory type);
        List<IntermediateDataSign> GetIntermediateSigns();
        object GetData(IDataSign sign);

        void RegistIntermediatData(string guid, object data);
    }
}
