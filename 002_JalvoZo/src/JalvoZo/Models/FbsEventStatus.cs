/*
 * An event status for a company with a name, default and enabled flags, and a colour stored as
 * three integer channels. StatusColor is an unmapped hex view over those channels: reading formats
 * them and writing parses them back.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;

namespace JalvoZo.Models
{
    public class FbsEventStatus
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
        public int ID { get; set; }

        [Display(Name = "Event Status")]
        public string EventStatusName { get; set; }

        [Display(Name = "Default")]
        public bool IsDefault { get; set; }

        [Display(Name = "Show Color")]
        public bool ShowColor { get; set; }

        public int StatusRed { get; set; }
        public int StatusGreen { get; set; }
        public int StatusBlue { get; set; }

        [NotMapped, DisplayName("Status Color")]
        public string StatusColor
        {
            // Each channel is formatted as at least two uppercase hex digits, so 255, 128 and 0
            // give "#FF8000"; values above 255 produce more digits.
            get => $"#{StatusRed:X2}{StatusGreen:X2}{StatusBlue:X2}";
            set
            {
                // Parsing goes pair by pair and only as far as the string reaches: "#AB" sets only
                // red, and a pair that fails to parse leaves its channel unchanged. A null value
                // throws.
                if (value.StartsWith("#")) value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int r)) StatusRed = r;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int g)) StatusGreen = g;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int b)) StatusBlue = b;
            }
        }

        /// <summary>
        /// Identifier of the company this status pertains to
        /// </summary>
        public int CompanyID { get; set; }

        [Display(Name="Enabled")]
        public bool IsEnabled { get; set; } = true;
    }
}
