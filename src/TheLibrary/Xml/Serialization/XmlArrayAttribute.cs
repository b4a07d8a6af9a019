using System;
using System.Reflection;

namespace Quanonor.PocketPC.TheLibrary.Xml.Serialization
{
    /// <summary>
    /// Marks an array property written by XmlSerializer as a wrapper element holding its items.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class XmlArrayAttribute : Attribute
    {
        private string _elementName;

        public XmlArrayAttribute() : this(null)
        {
        }

        public XmlArrayAttribute(string elementName)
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
