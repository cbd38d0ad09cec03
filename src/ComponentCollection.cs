using System.Collections.Generic;
using System.Xml.Serialization;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    ///  Name space for THIRD party components deserialized from RemoteRENRAVEL
    /// </summary>
    [XmlRoot(ElementName = "ThirdPartyComponents")]
    public class ComponentCollection
    {
        /// <summary>
        ///     Gets or sets const list of Third party components. <br />
        /// </summary>
        private List<ComponentList> _thirdpartyComponents;

        /// <summary>
        /// Gets or sets const list of Third party components.
        /// </summary>
        [XmlElement("component")]
        public List<ComponentList> ComponentCollectionList
        {
            // Holds null until the serializer or a caller assigns a list, so callers should check
            // for null before iterating.
            get
            {
                return _thirdpartyComponents;
            }

            // Keeps the given reference without copying it, so the caller and this object share
            // one list and later edits show up on both sides.
            set
            {
                _thirdpartyComponents = value;
            }
        }
    }

    /// <summary>
    /// Different Components required for RENRAVEL 8S operation
    /// </summary>
    [System.Serializable]
    public class ComponentList
    {
        /// <summary>
        /// Gets or sets Name of the component.
        /// </summary>
        [XmlElement("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets Version of the component.
        /// </summary>
        [XmlElement("componentversion")]
        public string Version { get; set; }

        /// <summary>
        ///     Gets or sets description about the component. <br />
        /// </summary>
        [XmlElement(ElementName = "description")]
        public string Description { get; set; }
    }
}
