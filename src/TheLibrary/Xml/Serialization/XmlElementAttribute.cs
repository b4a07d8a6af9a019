using System;
using System.Reflection;

namespace Quanonor.PocketPC.TheLibrary.Xml.Serialization
{
    /// <summary>
    /// Marks a property written by XmlSerializer as one element. An array property is written as a
    /// wrapper element holding one element per item.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class XmlElementAttribute : Attribute
    {
        private string _elementName;

        public XmlElementAttribute() : this(null)
        {
        }

        public XmlElementAttribute(string elementName)
        {
            _elementName = elementName;
        }

        public string ElementName
        {
            get { return _elementName; }
        }

        /// <summary>
        /// A null element name becomes the member's name.
        /// </summary>
        internal void Prepare(MemberInfo member)
        {
            if (_elementName == null)
            {
                _elementName = member.Name;
            }
        }
    }
}
