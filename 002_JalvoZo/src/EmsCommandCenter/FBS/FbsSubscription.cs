/*
 * Per-company record of a subscription identifier and its expiry time, keyed by a
 * database-generated ID. Company is excluded from JSON, so serializing a subscription does not
 * pull in the company.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using EmsCommandWeb.Data;

namespace EmsCommandCenter.FBS
{
    public class FbsSubscription
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }
        public int CompanyID { get; set; }
        [JsonIgnore]
        public virtual Company Company { get; set; }
        public string SubscriptionID { get; set; }
        public DateTime Expiry { get; set; }
    }
}
