/*
 * One named analytics value with a type tag and a priority. There is one nullable slot per value
 * kind, so the slots that are not used stay null.
 */
using System;

namespace JalvoZo.Models
{
    public class AnalyticDataField
    {
        public string FieldName { get; set; }
        public AnalyticType FieldType { get; set; }
        public int FieldPriority { get; set; }
        public string StringValue { get; set; }
        public int? IntValue { get; set; }
        public decimal? DecimalValue { get; set; }
        public double? DoubleValue { get; set; }
        public DateTime? DateTimeValue { get; set; }
        public TimeSpan? TimeSpanValue { get; set; }
    }
}
