/*
 * Defines the XML shape of the card type settings: a list of card types, each with an id, a name,
 * integer id ranges and a validity value. The list is stored as an XML-serialized application
 * setting under the root element cardTypeSpecifications.
 */
using RalteRo.CardReader;
using System.Collections.Generic;
using System.Configuration;
using System.Windows;
using System.Xml.Serialization;
using RalteRo;

namespace RalteRo.LightningRegistration
{
    public class CardType
    {
        [XmlElement(ElementName = "id")]
        public int Id { get; set; }
        [XmlElement(ElementName = "name")]
        public string Name { get; set; }
        /// <summary>
        /// Serialized as an idRanges element that wraps one IdRange element per range.
        /// </summary>
        [XmlArray("idRanges"), XmlArrayItem(typeof(IdRange))]
        public IdRange[] IdRanges { get; set; }
        [XmlElement(ElementName = "validity")]
        public InconsistencyValidation Validity { get; set; }
    }

    public class IdRange
    {
        [XmlElement(ElementName = "fromId")]
        public int FromId { get; set; }
        [XmlElement(ElementName = "toId")]
        public int ToId { get; set; }
    }

    [XmlRoot("cardTypeSpecifications")]
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class CardTypeSpecifications : List<CardType>
    { }
}
