/*
 * Two sample plugins that work only through DataInterop. CurveAverage picks a curve by name from
 * the first well, averages it and registers the result as intermediate data under AverageGuid.
 * PrintIntermediate writes out every intermediate value it can see and reports data updates.
 */
using System;
using System.IO;
using System.Linq;

namespace BELNEZA.Plugin.Example
{
    /// <summary>
    /// 示例插件：计算井曲线的平均值，登记为中间数据
    /// </summary>
    [PluginType(Name = "曲线平均值", Description = "计算井曲线的平均值")]
    [OutputParameter(AverageGuid, "平均值", typeof(double))]
    public class CurveAverage : AbstractExecuteObj
    {
        public const string AverageGuid = "3b0e6c52-7d1f-4a8e-9c2b-5f4d1e0a6b71";

        private const string SettingFile = "curve.txt";

        /// <summary>
        /// Defaults to GR, so without loaded settings the host's data gives (60+70+50+70)/4 = 62.5.
        /// </summary>
        private string _curveName = "GR";

        public override void LoadSettings(string loadDirectory)
        {
            // The whole file content becomes the curve name as is, including any trailing
            // whitespace or newline.
            _curveName = File.ReadAllText(Path.Combine(loadDirectory, SettingFile));
        }

        public override void DoSetting(string saveDirectory)
        {
            File.WriteAllText(Path.Combine(saveDirectory, SettingFile), _curveName);
        }

        public override void Execute()
        {
            IWellSign well = DataInterop.GetWellSigns().First();
            // First throws if no curve carries this name.
            IDataSign curve = DataInterop.GetWellDataSigns(well, DataCategory.Curve).First(p => p.Name == _curveName);
            double[] values = (double[])DataInterop.GetData(curve);

            // Average throws on an empty array.
            DataInterop.RegistIntermediatData(AverageGuid, values.Average());
        }
    }

    /// <summary>
    /// 示例插件：打印管线中的中间数据
    /// </summary>
    [PluginType(Name = "打印中间数据", Description = "打印管线中的中间数据")]
    public class PrintIntermediate : AbstractExecuteObj
    {
        /// <summary>
        /// This plugin has no settings to write.
        /// </summary>
        public override void DoSetting(string saveDirectory)
        {
        }

        public override void Execute()
        {
            foreach (IntermediateDataSign sign in DataInterop.GetIntermediateSigns())
            {
                Console.WriteLine("中间数据: {0}", DataInterop.GetData(sign));
            }
        }

        public override void DataUpdated()
        {
            Console.WriteLine("中间数据已更新");
        }
    }
}
