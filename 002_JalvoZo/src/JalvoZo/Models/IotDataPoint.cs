/*
 * Stores one keyed value for a company, as text and as a number, with creation and modification
 * times and an optional removal time; Key is required and the database generates ID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
    public class IotDataPoint
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }
        public int CompanyId { get; set; }
        [Required]
        public string Key { get; set; }
        public string TextValue { get; set; }
        public double NumericValue { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public DateTime? Removed { get; set; }
    }
}
