/*
 * Maps a Roles root element to an object for XmlSerializer. Each unqualified Role child becomes
 * one entry of Items, in document order, and the attributes mark the type as anonymous and never
 * serialized as null.
 */
using System.Xml.Serialization;

namespace DASHConfig
{
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("Roles", IsNullable=false)]
    public class Roles {
        
        private Role[] itemsField;
        
        /// <summary>
        /// With no Role children in the input, Items is left null by the serializer rather than set
        /// to an empty array.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Role", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Role[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
}
