/*
 * Maps an XML weather forecast document onto classes for XmlSerializer. Previsions is the root: a
 * few header values plus one Echeance per forecast step. Each Echeance groups measurement
 * elements, and most of them wrap one or more Level elements that pair a val attribute with a
 * numeric text value. Most leaf values stay strings, so any parsing or unit handling is left to
 * callers.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Xml2CSharp {

    [XmlRoot(ElementName = "level")]
    public class Level {

        [XmlAttribute(AttributeName = "val")]
        public string Val { get; set; }

        /// <summary>
        /// XmlSerializer reads this element text as a double using culture-invariant XML number
        /// rules, so a comma decimal or empty text fails deserialization.
        /// </summary>
        [XmlText]
        public double Text { get; set; }
    }

    [XmlRoot(ElementName = "temperature")]
    public class Temperature {

        /// <summary>
        /// XmlElement on a list maps repeated level children placed directly under temperature,
        /// with no wrapper element; each one becomes an entry, in document order.
        /// </summary>
        [XmlElement(ElementName = "level")]
        public List<Level> Level { get; set; }
    }

    [XmlRoot(ElementName = "pression")]
    public class Pression {

        /// <summary>
        /// Declared as a single Level, unlike Temperature and Nebulosite, so it maps one level
        /// child.
        /// </summary>
        [XmlElement(ElementName = "level")]
        public Level Level { get; set; }
    }

    [XmlRoot(ElementName = "pluie")]
    public class Pluie {

        [XmlAttributeAttribute(AttributeName = "interval")]
        public string Interval { get; set; }

        /// <summary>
        /// The rain amount stays a string, so no numeric parsing happens here, unlike Level.Text.
        /// </summary>
        [XmlTextAttribute]
        public string Text { get; set; }
    }

    [XmlRoot(ElementName = "pluie_convective")]
    public class Pluie_convective {

        [XmlAttributeAttribute(AttributeName = "interval")]
        public string Interval { get; set; }

        [XmlTextAttribute]
        public string Text { get; set; }
    }
    
    [XmlRoot(ElementName = "humidite")]
    public class Humidite {

        [XmlElement(ElementName = "level")]
        public Level Level { get; set; }
    }
    
    [XmlRoot(ElementName = "vent_moyen")]
    public class Vent_moyen {

        [XmlElement(ElementName = "level")]
        public Level Level { get; set; }
    }

    [XmlRoot(ElementName = "vent_rafales")]
    public class Vent_rafales {

        [XmlElement(ElementName = "level")]
        public Level Level { get; set; }
    }
    
    [XmlRoot(ElementName = "vent_direction")]
    public class Vent_direction {

        [XmlElement(ElementName = "level")]
        public Level Level { get; set; }
    }
    
    [XmlRoot(ElementName = "nebulosite")]
    public class Nebulosite {

        [XmlElement(ElementName = "level")]
        public List<Level> Level { get; set; }
    }
    
    [XmlRoot(ElementName = "echeance")]
    public class Echeance {

        [XmlElement(ElementName = "temperature")]
        public Temperature Temperature { get; set; }
        
        [XmlElement(ElementName = "pression")]
        public Pression Pression { get; set; }

        [XmlElement(ElementName = "pluie")]
        public Pluie Pluie { get; set; }

        [XmlElement(ElementName = "pluie_convective")]
        public Pluie_convective Pluie_convective { get; set; }

        [XmlElement(ElementName = "humidite")]
        public Humidite Humidite { get; set; }

        [XmlElement(ElementName = "vent_moyen")]
        public Vent_moyen Vent_moyen { get; set; }

        [XmlElement(ElementName = "vent_rafales")]
        public Vent_rafales Vent_rafales { get; set; }

        [XmlElement(ElementName = "vent_direction")]
        public Vent_direction Vent_direction { get; set; }

        /// <summary>
        /// These three values are plain element text kept as strings, so nothing here checks their
        /// format.
        /// </summary>
        [XmlElement(ElementName = "iso_zero")]
        public string Iso_zero { get; set; }

        [XmlElement(ElementName = "risque_neige")]
        public string Risque_neige { get; set; }

        [XmlElement(ElementName = "cape")]
        public string Cape { get; set; }

        [XmlElement(ElementName = "nebulosite")]
        public Nebulosite Nebulosite { get; set; }

        /// <summary>
        /// Hour and timestamp are attributes of echeance and are kept unparsed as strings.
        /// </summary>
        [XmlAttributeAttribute(AttributeName = "hour")]
        public string Hour { get; set; }

        [XmlAttributeAttribute(AttributeName = "timestamp")]
        public string Timestamp { get; set; }
    }

    [XmlRoot(ElementName = "previsions")]
    public class Previsions {

        [XmlElement(ElementName = "request_state")]
        public string Request_state { get; set; }

        [XmlElement(ElementName = "source")]
        public string Source { get; set; }

        [XmlElement(ElementName = "message")]
        public string Message { get; set; }

        [XmlElement(ElementName = "request_time")]
        public string Request_time { get; set; }

        [XmlElement(ElementName = "request_key")]
        public string Request_key { get; set; }

        [XmlElement(ElementName = "model_run")]
        public string Model_run { get; set; }

        /// <summary>
        /// Every echeance child of the root maps to one entry here, in document order, with no
        /// wrapper element.
        /// </summary>
        [XmlElement(ElementName = "echeance")]
        public List<Echeance> Echeance { get; set; }
    }
    
}
