/*
 * Carries the data for one event e-mail: the event ID, subject and body, a cancel flag, organizer,
 * all-day flag, start and end, receiver, location and description.
 */
using System;

namespace JalvoZo.Models
{
    public class CalendarNotificationModel
    {
        /// <summary>
        /// Titles and template file names pair by prefix: the NEW_, EDIT_ and CANCEL_ constants
        /// belong together, one pair for each kind of change.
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
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }

        public string ReceiverEmail { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
    }
}
