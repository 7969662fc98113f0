namespace Telnorex.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Instants answer of the server, in both of its shapes: the appliances and rooms of an object
    /// (data.objects) and the latest readings of a type (Instantaneous.Results).
    /// </summary>
    public class InstantRootObject
    {
        public InstantData data { get; set; }
        public InstantaneousData Instantaneous { get; set; }

        public class InstantData
        {
            public List<InstantObject> objects { get; set; }
        }

        public class InstantObject
        {
            public List<Appliance> appliances { get; set; }
            public List<Room> rooms { get; set; }
        }

        public class InstantaneousData
        {
            public List<Result> Results { get; set; }
        }
    }

    /// <summary>
    /// One reading of a sensor. Value and TimeStamp are text: "on", "closed", "yes", or a number
    /// with a '.' decimal point.
    /// </summary>
    public class Result
    {
        public string SensorId { get; set; }
        public string Room { get; set; }
        public string Value { get; set; }
        public string Unit { get; set; }
        public string TimeStamp { get; set; }
    }

    public class Appliance
    {
        /// <summary>
        /// "LIG" for a light, "SHU" for a shutter.
        /// </summary>
        public string appliance_type_uid { get; set; }
        public string state { get; set; }
    }

    /// <summary>
    /// A room, both as the server sends it (with its appliances) and as the states page shows it
    /// (RoomName, Temperature).
    /// </summary>
    public class Room
    {
        public List<Appliance> appliances { get; set; }
        public string RoomName { get; set; }
        public string Temperature { get; set; }
    }
}
