/*
 * Gives plugins an in-memory data source: one well and two curves, held in static fields and
 * exposed through the PluginInvoker overrides. GetWellSigns returns the single well.
 * GetWellDataSigns builds curve signs only when asked for that well and the Curve category.
 * GetDataSourceData then resolves a sign back to its array by name. HostInvokerFactory turns a
 * pipeline's type ID into a fresh invoker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace BELNEZA.Plugin.Example
{
    /// <summary>
    /// 宿主的调用器：插件通过它读取宿主的井数据（内存中的一口井、两条曲线）
    /// </summary>
    [Serializable]
    public class HostInvoker : PluginInvoker
    {
        /// <summary>
        /// Shared by every HostInvoker instance; incoming wells are matched against it by name
        /// through WellSign.Equals.
        /// </summary>
        private static readonly IWellSign Well = new WellSign("W1");

        /// <summary>
        /// Keyed by curve name; the arrays differ in length (4 and 3), so callers must not assume
        /// equal sample counts across curves.
        /// </summary>
        private static readonly Dictionary<string, double[]> Curves = new Dictionary<string, double[]>
        {
            { "GR", new double[] { 60, 70, 50, 70 } },
            { "DEN", new double[] { 2.4, 2.5, 2.6 } },
        };

        public HostInvoker()
        {
        }

        public HostInvoker(PluginInfo pluginInfo)
            : base(pluginInfo)
        {
        }

        /// <summary>
        /// Serialization constructor that hands the stored state to the base class.
        /// </summary>
        protected HostInvoker(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override List<IWellSign> GetWellSigns()
        {
            return new List<IWellSign> { Well };
        }

        public override List<IDataSign> GetWellDataSigns(IWellSign well, DataCategory type)
        {
            // Any other well or any non-Curve category yields an empty list, never null.
            if (!Well.Equals(well) || type != DataCategory.Curve)
                return new List<IDataSign>();

            // Each sign takes the requested well's name as its group, so CurveSign.Equals
            // separates same-named curves of different wells.
            return Curves.Keys.Select(name => (IDataSign)new CurveSign(name, well.Name)).ToList();
        }

        protected override object GetDataSourceData(IDataSign sign)
        {
            double[] values;
            // The lookup uses only the sign's Name and ignores GroupName; an unknown name returns
            // null.
            return Curves.TryGetValue(sign.Name, out values) ? values : null;
        }
    }

    public class WellSign : IWellSign
    {
        public WellSign(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool Equals(IWellSign other)
        {
            // Equality is by name alone; a null argument gives false.
            return null != other && other.Name == Name;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("name", Name);
        }
    }

    /// <summary>
    /// 井曲线标识，分组名为井名
    /// </summary>
    public class CurveSign : IDataSign
    {
        public CurveSign(string name, string wellName)
        {
            Name = name;
            GroupName = wellName;
        }

        public string Name { get; private set; }

        public string GroupName { get; private set; }

        public DataCategory Category
        {
            get { return DataCategory.Curve; }
        }

        public DataSignType SignType
        {
            get { return DataSignType.DataSource; }
        }

        public bool Equals(IDataSign other)
        {
            // Name and group must both match, so GR of one well differs from GR of another.
            return null != other && other.Name == Name && other.GroupName == GroupName;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("name", Name);
            info.AddValue("group_name", GroupName);
        }
    }

    /// <summary>
    /// 宿主的调用器工厂，加载管线时按类型创建调用器
    /// </summary>
    public class HostInvokerFactory : IInvokerFactory
    {
        public IInvokeObj CreateInvoker(int typeID)
        {
            // Unrecognised IDs return null rather than throwing.
            switch ((InvokerTypeID)typeID)
            {
                case InvokerTypeID.ID_Plugin:
                    return new HostInvoker();
                case InvokerTypeID.ID_Composite:
                    return new CompositeInvoker();
                default:
                    return null;
            }
        }
    }
}
