/*
 * Describes one output parameter registered for an invoker. It pairs an OutputParameterAttribute,
 * whose GUID, name, type name, category and description it exposes read-only, with the owning
 * invoker's ID and name. It also carries a RegistID created fresh for each registration. It
 * persists either by binary serialization under versioned keys or as XML, where the IDs and
 * invoker name are attributes and the attribute object is a nested child element.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BELNEZA.Plugin
{
    /// <summary>
    /// 输出参数
    /// </summary>
    [Serializable()]
    public class ExecuteObjOutputParam : IInvokerOutputParam, ISerializable, IXmlSerializable
    {
        private ExecuteObjOutputParam()
        {
        }

        /// <summary>
        /// constructor for deserializing
        /// </summary>
        private ExecuteObjOutputParam(SerializationInfo info, StreamingContext context)
        {
            // The version is read but unused; the keys below must match those written in
            // GetObjectData.
            int ver = info.GetInt32("ExecuteObjOutputParam_ver");

            RegistID = info.GetString("regist_id");
            InvokerID = info.GetString("eop_invoker_id");
            InvokerName = info.GetString("invoker_name");

            // The as-cast yields null if the stored object is not an OutputParameterAttribute;
            // OriginID, Name and the other forwarding properties would then throw
            // NullReferenceException.
            _attrib = info.GetValue("attrib", typeof(OutputParameterAttribute)) as OutputParameterAttribute;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ExecuteObjOutputParam_ver", 1);
            
            info.AddValue("regist_id", RegistID);
            info.AddValue("eop_invoker_id", InvokerID);
            info.AddValue("invoker_name", InvokerName);

            info.AddValue("attrib", _attrib);
        }

        /// <summary>
        /// xml序列化接口
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            RegistID = reader.GetAttribute("regist_id");
            InvokerID = reader.GetAttribute("eop_invoker_id");
            InvokerName = reader.GetAttribute("invoker_name");

            // Moves off the wrapper element's start tag onto its content so XmlSerializer starts
            // at the nested OutputParameterAttribute element.
            reader.Read();

            XmlSerializer formatter = new XmlSerializer(typeof(OutputParameterAttribute));
            _attrib = formatter.Deserialize(reader) as OutputParameterAttribute;

            // After Deserialize the reader sits just past the nested element; this Read advances
            // once more, normally past the wrapper's end tag.
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("regist_id", RegistID);
            writer.WriteAttributeString("eop_invoker_id", InvokerID);
            writer.WriteAttributeString("invoker_name", InvokerName);

            XmlSerializer formatter = new XmlSerializer(typeof(OutputParameterAttribute));
            // The attribute object is written as a child element; this must come after the three
            // WriteAttributeString calls, since attributes cannot be written once element content
            // has started.
            formatter.Serialize(writer, _attrib);
        }
        
        public ExecuteObjOutputParam(OutputParameterAttribute attrib, string invokerID, string invokerName)
        {
            _attrib = attrib;
            this.InvokerID = invokerID;
            this.InvokerName = invokerName;

            // A new RegistID is made on every construction. Registering the same attribute twice
            // for one invoker gives two different RegistIDs, while OriginID is the attribute's
            // GUID for both.
            this.RegistID = Guid.NewGuid().ToString();
        }

        private OutputParameterAttribute _attrib;

        public string RegistID { get; private set; }

        /// <summary>
        /// These read-only properties forward to _attrib, so they reflect whatever attribute object
        /// was constructed or deserialized.
        /// </summary>
        public string OriginID { get { return _attrib.GUID; } }

        public string InvokerID { get; private set; }

        public string InvokerName { get; private set; }

        public string Name { get { return _attrib.Name; } }
       
        public string TypeName { get { return _attrib.TypeName; } }

        public DataCategory Category { get { return _attrib.Category; } }

        public string Description { get { return _attrib.Description; } }
    }
}
