namespace Telnorex.Models.Aggregated
{
    using System.Collections.Generic;

    /// <summary>
    /// Aggregated consumption of a source over a period: one result per step, and the total.
    /// </summary>
    public class AggregatedRootObject
    {
        public AggregatedData Aggregated { get; set; }
    }

    public class AggregatedData
    {
        public List<Result> Results { get; set; }
        public double Total { get; set; }
    }

    public class Result
    {
        public string Timestamp { get; set; }
        public double Value { get; set; }
    }
}
