/*
 * Describes one display screen: its name, region, owning company, player ID and type, player and
 * monitor versions, and the time of its last ping, which may be unset.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
    public class Display
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }
        public string DisplayName { get; set; }
        public string Region { get; set; }
        public int CompanyID { get; set; }
        public int PlayerID { get; set; }
        public PlayerType PlayerType { get; set; }
        public string PlayerVersion { get; set; }
        public int MonitorVersion { get; set; }
        public DateTime? LastPing { get; set; }

        public string GetPlayerID()
        {
            // Splits the number by millions, thousands and units, each padded to three digits, so
            // 12345678 gives 012-345-678; a value of a billion or more gives a first group longer
            // than three digits.
            return string.Format("{0:000}-{1:000}-{2:000}", this.PlayerID / 1000000, (this.PlayerID / 1000) % 1000, this.PlayerID % 1000);
        }
    }
}
