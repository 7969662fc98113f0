/*
 * Nested classes mirror the JSON of the server's sources and aggregations answer: data.objects is
 * a list of GenericItem, and each item fills only the members of its own shape. A source item
 * carries sources with their stats, applianceInterval with timed values per appliance, and
 * appliance_type with colours per brand; a combo item carries chart_type, color_map and
 * data.series. When the deserializer finds no key for a member, it keeps its default: null for
 * lists, arrays and objects, and 0 for value.
 */
namespace Telnorex.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Sources and aggregations answer of the server. One class holds the members of the two
    /// shapes it comes in: sources with their intervals, and combo items with series.
    /// </summary>
    public class GenericObject
    {
        public GenericData data { get; set; }

        public class GenericData
        {
            public List<GenericItem> objects { get; set; }
        }

        public class GenericItem
        {
            public List<Source> sources { get; set; }
            /// <summary>
            /// One entry per time range; each pairs its begin and end with the appliance values
            /// read inside that range.
            /// </summary>
            public ApplianceInterval[] applianceInterval { get; set; }
            public List<ApplianceType> appliance_type { get; set; }
            public string source_type { get; set; }
            public string chart_type { get; set; }
            public string source_name { get; set; }
            /// <summary>
            /// A plain double, so an item without this key reads as 0 rather than null.
            /// </summary>
            public double value { get; set; }
            public ColorMap color_map { get; set; }
            public SeriesData data { get; set; }
        }

        public class Source
        {
            public string source_name { get; set; }
            public List<Stat> stats { get; set; }
        }

        /// <summary>
        /// An aggregation slot of a source, reaching hours back from now (a negative number).
        /// </summary>
        public class Stat
        {
            public string name { get; set; }
            /// <summary>
            /// Counted back from now as a negative number, for example -24 for a slot reaching one
            /// day back.
            /// </summary>
            public double hours { get; set; }
        }

        public class ApplianceInterval
        {
            public ValuesData data { get; set; }
            public Interval interval { get; set; }
        }

        public class ValuesData
        {
            public List<ApplianceValue> values { get; set; }
        }

        public class ApplianceValue
        {
            public double value { get; set; }
            public DateTime at { get; set; }
            public string appliance_name { get; set; }
        }

        public class Interval
        {
            public DateTime begin { get; set; }
            public DateTime end { get; set; }
        }

        public class ApplianceType
        {
            public string brand_name { get; set; }
            public string brand_label { get; set; }
            public string energy { get; set; }
            public string color { get; set; }
        }

        public class ColorMap
        {
            public string solid_color { get; set; }
        }

        public class SeriesData
        {
            public List<Serie> series { get; set; }
        }

        public class Serie
        {
            public double value { get; set; }
            public string label { get; set; }
            public string category { get; set; }
            public string appliance_category { get; set; }
        }
    }
}
