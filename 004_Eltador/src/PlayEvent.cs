using System;

namespace Eltador
{
	/// <summary>
	/// A structure representing a fully defined and actionable playlist.
	/// </summary>
	public struct PlayEvent
	{
		/// <summary>
		/// The primary key in the parent class of this struct, serving as a unique identifier for each playlist.
		/// </summary>
		public int PlayEventID;
		/// <summary>
		/// Relates the event to a specific layout.
		/// </summary>
		public string PlayList;
		/// <summary>
		/// Lower numbered PlayEvents take precedence.
		/// </summary>
		public int Priority;
		/// <summary>
		/// Stored as int, not bool; no meaning of the values is defined in this struct.
		/// </summary>
		public int Enabled;
		/// <summary>
		/// A description of the playlist.
		/// </summary>
		public string Description;
		/// <summary>
		/// The scheduled date on which to begin playing the event.
		/// </summary>
		public DateTime StartDate;
		/// <summary>
		/// The scheduled date on which to stop playing an event.
		/// </summary>
		public DateTime StopDate;
		/// <summary>
		/// StartTime and StopTime are DateTime values separate from StartDate and StopDate, so the
		/// date part and the time part are held in different fields.
		/// </summary>
		public DateTime StartTime;
		public DateTime StopTime;
		/// <summary>
		/// Indicates the event's recurrence frequency.
		/// </summary>
		public int Recurrence;
		/// <summary>
		/// The recurrence period length that should pass before a subsequent occurrence.
		/// </summary>
		public int RecurSkip;
		/// <summary>
		/// The days of the week on which to recur.
		/// </summary>
		public int RecurDayOfWeek;
		/// <summary>
		/// The days of the month on which to recur.
		/// </summary>
		public int RecurDayOfMonth;
		/// <summary>
		/// The order of the action (Sequential or By Weight).
		/// </summary>
		public int RecurOrder;
		/// <summary>
		/// The month(s) on which to recur.
		/// </summary>
		public int RecurMonth;
		/// <summary>
		/// Identifies the user who defined the event.
		/// </summary>
		public int UserID;
	}
}
