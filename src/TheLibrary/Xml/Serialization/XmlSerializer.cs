/*
 * Maps an object's attributed public properties to one flat XML element and back, without
 * generated code. Both directions find the root name through GetRoot and each property's element
 * name through GetElementName, so they agree as long as the attributes are unchanged. Scalars pass
 * through ToString and FromString, whose formats are paired so that what one writes the other
 * parses. Arrays add a wrapper element whose children are named by GetItem. No state is kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace Quanonor.PocketPC.TheLibrary.Xml.Serialization
{
    /// <summary>
    /// Writes and reads the public properties that carry XmlElementAttribute or XmlArrayAttribute:
    /// int, bool, string, TimeSpan, DateTime, enums and arrays of them. The root element is named
    /// by the type's XmlTypeAttribute, or by the type itself when it has none.
    /// </summary>
    public class XmlSerializer
    {
        public void Serialize(XmlWriter writer, object o)
        {
            XmlTypeAttribute root = GetRoot(o.GetType());
            // Every element, property and item elements included, is written in the root's
            // namespace.
            writer.WriteStartElement(root.TypeName, root.Namespace);
            foreach (PropertyInfo property in o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                string name = GetElementName(property);
                // Members without the attributes, and null values, are not written.
                object value = (name == null) ? null : property.GetValue(o, null);
                if (value == null)
                {
                    continue;
                }
                if (property.PropertyType.IsArray)
                {
                    // An array becomes a wrapper named after the property with one child per item,
                    // e.g. Names holding two String elements.
                    writer.WriteStartElement(name, root.Namespace);
                    foreach (object item in (Array)value)
                    {
                        writer.WriteElementString(GetItem(property).ElementName, root.Namespace, ToString(item));
                    }
                    writer.WriteEndElement();
                }
                else
                {
                    writer.WriteElementString(name, root.Namespace, ToString(value));
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Elements without a matching property are skipped; properties without an element keep
        /// the value the type's constructor gives them.
        /// </summary>
        public object Deserialize(XmlReader reader, Type type)
        {
            XmlTypeAttribute root = GetRoot(type);
            // Needs a public parameterless constructor; its initial values are what missing
            // elements leave in place.
            object result = Activator.CreateInstance(type);
            reader.MoveToContent();
            // Emptiness must be read before ReadStartElement moves past the tag: an empty root
            // such as <AgentSettings/> has no end tag, so ReadEndElement must not run for it.
            bool isEmpty = reader.IsEmptyElement;
            // Throws XmlException when the root's name or namespace differs from what the type
            // declares.
            reader.ReadStartElement(root.TypeName, root.Namespace);
            if (isEmpty)
            {
                return result;
            }
            // MoveToContent skips whitespace and comments, and the loop stops at the root's end
            // tag; element order does not matter, and a repeated element overwrites the earlier
            // value.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                PropertyInfo property = FindProperty(type, reader.LocalName);
                if (property == null)
                {
                    reader.Skip();
                }
                else if (property.PropertyType.IsArray)
                {
                    property.SetValue(result, ReadArray(reader, GetItem(property).Type), null);
                }
                else
                {
                    // ReadElementString takes text-only content; an element holding child elements
                    // throws XmlException.
                    property.SetValue(result, FromString(reader.ReadElementString(), property.PropertyType), null);
                }
            }
            reader.ReadEndElement();
            return result;
        }

        private static Array ReadArray(XmlReader reader, Type itemType)
        {
            List<object> items = new List<object>();
            // An empty wrapper is stepped over with Read and yields a zero-length array.
            if (reader.IsEmptyElement)
            {
                reader.Read();
            }
            else
            {
                reader.ReadStartElement();
                // Child elements count as items whatever their names; the item name from GetItem
                // is used only when writing.
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    items.Add(FromString(reader.ReadElementString(), itemType));
                }
                reader.ReadEndElement();
            }
            // Array.CreateInstance gives an array of the exact item type, e.g. string[], which the
            // property's SetValue needs; an object[] would be rejected.
            Array result = Array.CreateInstance(itemType, items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                result.SetValue(items[i], i);
            }
            return result;
        }

        private static XmlTypeAttribute GetRoot(Type type)
        {
            XmlTypeAttribute root = (XmlTypeAttribute)Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute));
            if (root == null)
            {
                root = new XmlTypeAttribute();
            }
            // Prepare runs on every lookup, a fresh default attribute included, before the names
            // are read.
            root.Prepare(type);
            return root;
        }

        /// <summary>
        /// Null when the property carries neither attribute.
        /// </summary>
        private static string GetElementName(PropertyInfo property)
        {
            // XmlElementAttribute wins when a property carries both attributes.
            XmlElementAttribute element = (XmlElementAttribute)Attribute.GetCustomAttribute(property, typeof(XmlElementAttribute));
            if (element != null)
            {
                element.Prepare(property);
                return element.ElementName;
            }
            XmlArrayAttribute array = (XmlArrayAttribute)Attribute.GetCustomAttribute(property, typeof(XmlArrayAttribute));
            if (array != null)
            {
                array.Prepare(property);
                return array.ElementName;
            }
            return null;
        }

        /// <summary>
        /// Items without XmlArrayItemAttribute are named after their type.
        /// </summary>
        private static XmlArrayItemAttribute GetItem(PropertyInfo property)
        {
            XmlArrayItemAttribute item = (XmlArrayItemAttribute)Attribute.GetCustomAttribute(property, typeof(XmlArrayItemAttribute));
            if (item == null)
            {
                Type itemType = property.PropertyType.GetElementType();
                // E.g. a string[] property without the attribute gets items named String, an int[]
                // Int32.
                item = new XmlArrayItemAttribute(itemType.Name, itemType);
            }
            return item;
        }

        private static PropertyInfo FindProperty(Type type, string elementName)
        {
            // A linear scan calling GetElementName on each property, repeated for every element
            // read.
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (GetElementName(property) == elementName)
                {
                    return property;
                }
            }
            return null;
        }

        private static string ToString(object value)
        {
            if (value is DateTime)
            {
                // RoundtripKind keeps the Kind: UTC values end in Z, local ones carry their
                // offset, unspecified ones neither.
                return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
            }
            if (value is bool)
            {
                // XmlConvert writes lower-case true and false, the forms XmlConvert.ToBoolean
                // reads back; Convert.ToString would give True.
                return XmlConvert.ToString((bool)value);
            }
            // TimeSpan gives "00:00:08", enums their member name.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object FromString(string text, Type type)
        {
            if (type == typeof(TimeSpan))
            {
                // Reads the same form Convert.ToString wrote, e.g. 00:00:08.
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(DateTime))
            {
                return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
            }
            if (type == typeof(bool))
            {
                return XmlConvert.ToBoolean(text);
            }
            if (type.IsEnum)
            {
                // Case-sensitive, matching the member names ToString writes; a comma list of names
                // is accepted for flags.
                return Enum.Parse(type, text, false);
            }
            // Covers int and string; an empty element becomes an empty string, but for int it
            // throws FormatException.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
