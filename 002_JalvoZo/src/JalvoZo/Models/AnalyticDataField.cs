/*
 * One named, prioritised analytic value: FieldType tags the kind, and each kind has its own
 * nullable slot; nothing here ties the tag to the slot that is filled.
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
