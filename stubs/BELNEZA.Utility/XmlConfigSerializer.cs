// Stand-in for the maker's utility library BELNEZA.Utility, which can't be had: XML configuration files.
using System;
using System.IO;
using System.Xml.Serialization;

namespace BELNEZA.Utility.XmlSerialize
{
    public static class XmlConfigSerializer
    {
        public static void SaveConfigFile(object config, string fileName)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fileName));
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                new XmlSerializer(config.GetType()).Serialize(fs, config);
            }
        }

        /// <summary>
        /// 文件不存在或无法解析时返回null
        /// </summary>
        public static T LoadConfigFile<T>(string fileName) where T : class
        {
            if (!File.Exists(fileName))
                return null;

            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    return new XmlSerializer(typeof(T)).Deserialize(fs) as T;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Error($"解析配置文件\"{fileName}\"失败！", ex);
                return null;
            }
        }
    }
}
