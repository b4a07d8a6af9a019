/*
 * Marks a class with an XML type name and namespace. Namespace defaults to an empty string, and
 * TypeName stays null until Prepare fills it in.
 */
using System;
using System.Reflection;

namespace Quanonor.PocketPC.TheLibrary.Xml.Serialization
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class XmlTypeAttribute : Attribute
    {
        private string _typeName;

        public XmlTypeAttribute() : this(null)
        {
        }

        private string _namespace = String.Empty;

        public XmlTypeAttribute(string typeName)
        {
            _typeName = typeName;
        }

        public string Namespace
        {
            get { return _namespace; }
            set { _namespace = value; }
        }

        public string TypeName
        {
            get { return _typeName; }
            set { _typeName = value; }
        }

        /// <summary>
        /// Fills the name only when none was given, so an explicit name is kept. For a class named
        /// Order declared without a name, TypeName becomes "Order". This changes the attribute
        /// instance itself.
        /// </summary>
        internal void Prepare(MemberInfo member)
        {
            if (_typeName == null)
            {
                _typeName = member.Name;
            }
        }
    }
}
