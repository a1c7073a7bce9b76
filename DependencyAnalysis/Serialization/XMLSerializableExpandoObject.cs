/*
 * Holds a report object whose members live in one dictionary, set through dynamic assignment or
 * Set, and writes it out as XML. WriteXml writes Name and TypeName as attributes, then one child
 * element for each non-null member. It recurses into nested objects and into lists of them, so a
 * tree of these objects becomes nested XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace DependencyAnalysis.Serialization {
    [Serializable]
    public class XmlSerializableExpandoObject : DynamicObject, IXmlSerializable, IReportObject
    {
        #region member vars
        /// <summary>
        /// Shared by Set, TrySetMember, TryGetMember, GetObjectData and WriteXml; setting an
        /// existing key replaces its value.
        /// </summary>
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        #endregion // member vars

        #region properties
        /// <summary>
        /// Kept outside the dictionary, so these are written as attributes rather than as child
        /// elements.
        /// </summary>
        public string Name { get; set; }
        public string TypeName { get; set; }
        #endregion // properties

        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            // Add the dynamic properties held in _properties to the info.
            foreach (KeyValuePair<string, object> entry in _properties) {
                // Null values are left out, as they are in WriteXml.
                if (entry.Value != null) {
                    info.AddValue(entry.Key, entry.Value);
                }
            }
        }

        #region Override DynamicObject
        /// <summary>
        /// Called when requesting a dynamic member based upon an invoke binder request 
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result) {
            // A name that was never set leaves result null, and returning true makes the dynamic
            // read yield null instead of raising a binder error.
            _properties.TryGetValue(binder.Name, out result);

            // Always return true
            return true;
        }

        public void Set(string key, object value) {
            _properties[key] = value;
        }

        /// <summary>
        /// Called when a request is made to set a dynamic member 
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, object value) {
            _properties[binder.Name] = value;
            return true;
        }
        #endregion


        #region Implementation of IXmlSerializable
        public XmlSchema GetSchema() {
            throw new NotImplementedException();
        }

        public void ReadXml(XmlReader reader) {
            throw new NotImplementedException();
        }

        public void WriteXml(XmlWriter writer) {

            // Attributes come first because XmlWriter accepts them only before any child content
            // of the element the caller has already opened.
            writer.WriteStartAttribute("Name");
            writer.WriteValue(Name);
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("TypeName");
            writer.WriteValue(TypeName);
            writer.WriteEndAttribute();

            foreach (KeyValuePair<string, object> entry in _properties)
            {
                // A null member produces no element, so null reads back the same as never set.
                if (entry.Value == null) continue;

                var subProperties = entry.Value as XmlSerializableExpandoObject;
                // String is excluded because it is itself IEnumerable and would otherwise be
                // walked as characters.
                var enumerableProperties = (entry.Value is string) ? null : entry.Value as IEnumerable;

                if (subProperties != null) {
                    writer.WriteStartElement(entry.Key);
                    subProperties.WriteXml(writer);
                    writer.WriteEndElement();
                } else if (enumerableProperties != null) {
                    writer.WriteStartElement(entry.Key);
                    // Every item must be an XmlSerializableExpandoObject or the cast throws; a
                    // Members list holding two items with TypeName Method yields a Members element
                    // containing two Method elements.
                    foreach (XmlSerializableExpandoObject xmlSerializableExpandoObject in enumerableProperties) {
                        writer.WriteStartElement(xmlSerializableExpandoObject.TypeName);
                        xmlSerializableExpandoObject.WriteXml(writer);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                } else {
                    // Other values become element text through WriteValue, unless they implement
                    // IXmlSerializable and write their own content.
                    var customSerializable = entry.Value as IXmlSerializable;
                    writer.WriteStartElement(entry.Key);
                    if (customSerializable == null) {
                        writer.WriteValue(entry.Value);
                    } else {
                        customSerializable.WriteXml(writer);
                    }
                    writer.WriteEndElement();    
                }
            }
        }
        #endregion
    }
}
