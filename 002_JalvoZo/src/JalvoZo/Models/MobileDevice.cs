/*
 * Records a registered mobile device: the identifying details sent at login, its access token with
 * registration and expiry times, and the active company and user. Theme is not stored in the
 * database and lives only in memory.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
    public class MobileDevice
    {

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceManufacturer { get; set; }
        public string DeviceVersion { get; set; }
        public string DevicePlatform { get; set; }
        public string AccessToken { get; set; }
        public DateTime Registered { get; set; }
        public DateTime Expiry { get; set; }
        public int ActiveCompanyId { get; set; }
        public int ApplicationUserId { get; set; }
        [NotMapped]
        public ThemeData Theme { get; set; }
    }
}
