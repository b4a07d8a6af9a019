using System;

namespace Quanonor.PocketPC.TheLibrary.Xml.Serialization
{
    /// <summary>
    /// Names the elements that hold the items of an array property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class XmlArrayItemAttribute : Attribute
    {
        private string _elementName;
        private Type _type;

        public XmlArrayItemAttribute(string elementName, Type type)
        {
            _elementName = elementName;
            _type = type;
        }

        public string ElementName
        {
            get { return _elementName; }
        }

        public Type Type
        {
            get { return _type; }
        }
    }
}
