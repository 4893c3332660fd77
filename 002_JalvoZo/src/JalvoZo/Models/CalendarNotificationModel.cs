/*
 * Data for one calendar event notification email, plus constants that pair the new, edited and
 * cancelled cases with a subject title and an HTML template file name.
 */
using System;

namespace JalvoZo.Models
{
    public class CalendarNotificationModel
    {
        /// <summary>
        /// Each title goes with the template of the same case below, for example EDIT_EVENT_TITLE
        /// with EDIT_EVENT_TEMPLATE.
        /// </summary>
        public const string NEW_EVENT_TITLE = "New Event Added";
        public const string EDIT_EVENT_TITLE = "Event Edited";
        public const string CANCEL_EVENT_TITLE = "Event Cancelled";
        public const string NEW_EVENT_TEMPLATE = "EVENT_CONFIRMATION.html";
        public const string EDIT_EVENT_TEMPLATE = "EVENT_UPDATED.html";
        public const string CANCEL_EVENT_TEMPLATE = "EVENT_CANCELED.html";

        public int EventID { get; set; }
        public string EmailSubject { get; set; }
        public string EmailMessage { get; set; }
        public bool CancelEvent { get; set; }
        public string Name { get; set; }
        public string OrganizerName { get; set; }
        public string OrganizerEmail { get; set; }
        public bool IsThisAnAllDayEvent { get; set; }
        /// <summary>
        /// Start and end are plain DateTime values; no time zone is carried here.
        /// </summary>
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public string ReceiverEmail { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
    }
}
