/*
 * Pairs a display group ID with an optional next publish time.
 */
using System;

namespace EmsCommandLib.EMS.Request;

public class SchedulePublishRequest
{
    public int DisplayGroupID { get; set; }
    public DateTime? NextPublish { get; set; }
}
