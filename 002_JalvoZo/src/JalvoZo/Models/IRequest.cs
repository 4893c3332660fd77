/*
 * Carries the payloads exchanged with display and mobile clients. These are a display's periodic
 * ping with resource usage and versions, and a registration that pairs a named display with its
 * player ID and type. The registration response gives back a display ID and access token, and a
 * mobile login carries device details and credentials.
 */
using System;

namespace JalvoZo.Models
{
    public class PingUpdateRequest
    {
        public int DisplayID { get; set; }
        public string AccessToken { get; set; }
        public DateTime PingTime { get; set; }
        public long MemoryUsage { get; set; }
        public long ProcessorTime { get; set; }
        public string DisplayAddress { get; set; }
        public string PlayerVersion { get; set; }
        /// <summary>
        /// Sent as text, while Display keeps MonitorVersion as an int.
        /// </summary>
        public string MonitorVersion { get; set; }
    }

    public class RegistrationRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }
        public int PlayerID { get; set; }
        public PlayerType PlayerType { get; set; }
    }

    public class RegistrationResponse
    {
        /// <summary>
        /// These two fields match the DisplayID and AccessToken pair that a PingUpdateRequest
        /// carries.
        /// </summary>
        public int DisplayID { get; set; }
        public string AccessToken { get; set; }
    }

    public class MobileLoginRequest
    {
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceManufacturer { get; set; }
        public string DeviceVersion { get; set; }
        public string DevicePlatform { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
