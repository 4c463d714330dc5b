/*
 * PluginClassify and PluginInfo describe one plugin entry of the XML plugin configuration: ID,
 * name, category, type name, assembly name and description. PluginInfo resolves its type lazily:
 * the first call to GetInstanceType or GetOutputParam runs Init, which looks up ReflectType and
 * collects the OutputParameterAttribute instances declared on that type. Results are cached in
 * fields outside the XML. Init marks the entry initialized even when lookup fails, so failure is
 * not retried: GetInstanceType then returns null and GetOutputParam an empty array.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using BELNEZA.Utility;

namespace BELNEZA.Plugin
{
    /// <summary>
    /// 插件类别
    /// </summary>
    [Serializable]
    public class PluginClassify
    {
        /// <summary>
        /// 类别名称
        /// </summary>
        [XmlAttribute()]
        public string Name { get; set; }
    }

    /// <summary>
    /// 插件信息结构体
    /// </summary>
    public class PluginInfo
    {
        /// <summary>
        /// GUID
        /// </summary>
        [XmlAttribute()]
        public string ID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [XmlAttribute()]
        public string Name { get; set; }

        /// <summary>
        /// 类别
        /// </summary>
        [XmlElement()]
        public PluginClassify Classify { get; set; }

        /// <summary>
        /// 插件类型全名
        /// </summary>
        [XmlAttribute()]
        public string ReflectType { get; set; }

        /// <summary>
        /// 插件名
        /// </summary>
        [XmlElement()]
        public string AssemblyName { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        [XmlElement()]
        public string Description { get; set; }

        /// <summary>
        /// These cached results are private fields, which XmlSerializer does not write;
        /// NonSerialized also keeps them out of binary serialization.
        /// </summary>
        [NonSerialized()]
        private bool _initialized = false;

        [NonSerialized()]
        private Type _objType = null;

        [NonSerialized()]
        private OutputParameterAttribute[] _outParams = null;

        /// <summary>
        /// 获取插件类型
        /// </summary>
        public Type GetInstanceType()
        {
            if(!_initialized)
                Init();

            return _objType;
        }

        /// <summary>
        /// 获取输出参数集合
        /// </summary>
        public OutputParameterAttribute[] GetOutputParam()
        {
            if (!_initialized)
                Init();

            return _outParams;
        }
        
        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            try
            {
                // Type.GetType returns null for a name it cannot resolve; a null ReflectType
                // instead throws ArgumentNullException, which the catch below logs.
                _objType = Type.GetType(ReflectType);
                if (null == _objType)
                {
                    LogHelper.Instance.WarnFormat("无法获取插件类型\"{0}\"！", ReflectType);
                    return;
                }

                // 这里获取了输出参数列表
                object[] attribs = _objType.GetCustomAttributes(typeof(OutputParameterAttribute), false);

                List<OutputParameterAttribute> lstAttrib = new List<OutputParameterAttribute>();
                foreach (Attribute attrib in attribs)
                {
                    lstAttrib.Add(attrib as OutputParameterAttribute);
                }

                _outParams = lstAttrib.ToArray();
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Error(string.Format("初始化插件\"{0}\" \"{1}\" 失败！", Name, ReflectType), ex);
            }
            finally
            {
                // The finally block also runs after the early return and after a logged exception,
                // so _outParams is never left null and Init is not run again.
                if (null == _outParams)
                    _outParams = new OutputParameterAttribute[0];

                _initialized = true;
            }
        }
    }
}
