/*
 * An attribute placed on a class, once per output, that declares one output parameter: its GUID,
 * name, category, type name and description. The first constructor declares a curve output with a
 * fixed type name. The second declares a custom output named by the given type's full name. In XML
 * the GUID, Name and Category are attributes, followed by Description and TypeName elements.
 */
using System;
using System.Xml.Serialization;

namespace BELNEZA.Plugin
{
    [Serializable]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class OutputParameterAttribute : Attribute, IXmlSerializable
    {
        [XmlAttribute]
        public string GUID { get; private set; }
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public DataCategory Category { get; private set; }
        [XmlElement]
        public string TypeName { get; private set; }
        [XmlElement]
        public string Description { get; set; }

        private OutputParameterAttribute() { }
        public OutputParameterAttribute(string guid, string name, string description = "")
        {
            GUID = guid;
            Name = name;
            Category = DataCategory.Curve;
            Description = description;
            TypeName = "BELNEZA.DataInterface.DataModel.ICurve";
        }

        public OutputParameterAttribute(string guid, string name, Type type, string description = "")
        {
            GUID = guid;
            Name = name;
            Category = DataCategory.Customize;
            Description = description;
            TypeName = type.FullName;
        }
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reading expects Description before TypeName, the order WriteXml writes them in. TypeName
        /// is read only if it comes right after Description. If no Description element is found,
        /// only the attributes are set and TypeName keeps its current value.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            GUID = reader.GetAttribute("GUID");
            Name = reader.GetAttribute("Name");
            Category = CategoryExtension.Parse(reader.GetAttribute("Category"));
            if (reader.ReadToDescendant("Description"))
            {
                Description = reader.ReadElementContentAsString();
                if (reader.IsStartElement("TypeName"))
                    TypeName = reader.ReadElementContentAsString();
                reader.Read();
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("GUID", GUID);
            writer.WriteAttributeString("Name", Name);
            // Category is written by its enum name, which CategoryExtension.Parse must accept when
            // read back.
            writer.WriteAttributeString("Category", Category.ToString());
            writer.WriteElementString("Description", Description);
            writer.WriteElementString("TypeName", TypeName);
        }
    }
}
