/*
 * One analytics record: a project code, the owner's token and name, an optional link to a previous
 * entry, and its typed fields.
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
