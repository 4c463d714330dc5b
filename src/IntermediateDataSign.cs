/*
 * Identifies an intermediate result by a GUID, carrying its display name, group, category, type
 * name and owning invoker ID. The same six values round-trip through binary serialization and
 * through XML attributes, and equality is decided by GUID alone.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BELNEZA.Plugin
{
    [Serializable()]
    public class IntermediateDataSign : IDataSign, ISerializable, IEquatable<IDataSign>, IXmlSerializable
    {
        public string Name { get; set; }
        
        public string TypeName { get; set; }
        
        public string GroupName { get; set; }

        public DataCategory Category { get; set; }
        
        public DataSignType SignType
        {
            get { return DataSignType.Intermediate; }
        }

        public string GUID { get; set; }

        public string InvokerID { get; set; }

        public IntermediateDataSign()
        {
        }

        /// <summary>
        /// constructor for deserializing
        /// </summary>
        private IntermediateDataSign(SerializationInfo info, StreamingContext context)
        {
            // Keys read here must match those written by GetObjectData.
            int ver = info.GetInt32("IntermediateDataSign_ver");

            Category = CategoryExtension.Parse(info.GetString("category"));
            Name = info.GetString("name");
            GroupName = info.GetString("group_name");
            GUID = info.GetString("id");
            InvokerID = info.GetString("ids_invoker_id");
            TypeName = info.GetString("type_name");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("IntermediateDataSign_ver", 1);
            
            info.AddValue("category", Category);
            info.AddValue("name", Name);
            info.AddValue("group_name", GroupName);
            info.AddValue("id", GUID);
            info.AddValue("ids_invoker_id", InvokerID);
            info.AddValue("type_name", TypeName);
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
            Name = reader.GetAttribute("name");
            GUID = reader.GetAttribute("id");
            InvokerID = reader.GetAttribute("ids_invoker_id");
            GroupName = reader.GetAttribute("group_name");
            // Category is written as its ToString text and parsed back here by
            // CategoryExtension.Parse.
            Category = CategoryExtension.Parse(reader.GetAttribute("category"));
            TypeName = reader.GetAttribute("type_name");
            // Skip moves the reader past this element and any content it has, so the caller
            // continues at the next node.
            reader.Skip();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("id", GUID);
            writer.WriteAttributeString("ids_invoker_id", InvokerID);
            writer.WriteAttributeString("group_name", GroupName);
            writer.WriteAttributeString("category", Category.ToString());
            writer.WriteAttributeString("type_name", TypeName);
        }

        public bool Equals(IDataSign other)
        {
            // Only another IntermediateDataSign can be equal. Two signs with the same GUID are
            // equal whatever their other values, and two with null GUIDs also compare equal.
            IntermediateDataSign sign = other as IntermediateDataSign;
            if (null == sign)
                return false;

            return this.GUID == sign.GUID;
        }
    }
}
