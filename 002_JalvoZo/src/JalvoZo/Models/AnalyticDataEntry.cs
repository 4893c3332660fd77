/*
 * A project-scoped batch of analytic fields submitted by a named owner, optionally linked to an
 * earlier entry by ID.
 */
using System.Collections.Generic;

namespace JalvoZo.Models
{
    public class AnalyticDataEntry
    {
        public string ProjectCode { get; set; }
        public string OwnerToken { get; set; }
        public string OwnerName { get; set; }
        public int? PrevEntryID { get; set; }
        public List<AnalyticDataField> Fields { get; set; }
    }
}
