/*
 * Holds one display notification: a status seen at a test time, plus a read flag. Title and
 * Description are rebuilt on each read from DisplayName, Status and TestTime.
 */
using System;

namespace JalvoZo.Models
{
    public class NotificationItem
    {
        public int NotificationID { get; set; }
        public int DisplayID { get; set; }
        public string DisplayName { get; set; }
        public DateTime TestTime { get; set; }
        public string Status { get; set; }
        public bool Read { get; set; }
        public string Title
        {
            get
            {
                return string.Format("{0} {1}", this.DisplayName, this.Status);
            }
        }
        public string Description
        {
            get
            {
                // TestTime uses the current culture's default date and time pattern.
                return string.Format("{0} {1} at {2}", this.DisplayName, this.Status, this.TestTime);
            }
        }
    }
}
