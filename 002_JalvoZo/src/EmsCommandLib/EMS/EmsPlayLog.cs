/*
 * Flat row that joins one media play with its display, media, frame, weather, camera, viewer and
 * gaze details, so it can be read without further lookups. The field groups carry the same names
 * as the columns of EmsPlayFrame, EmsWeatherSession, EmsViewerRecord and EmsGazeSession.
 * PlayDuration is not stored; it is derived from the two times. Clone copies every settable field
 * into a new instance; the strings are shared, which is harmless because they are immutable.
 */
using System;

namespace EmsCommandLib.EMS;

public class EmsPlayLog
{
    #region display
    public int DisplayID { get; set; }
    public string DisplayName { get; set; }
    #endregion

    #region media
    public int MediaID { get; set; }
    public string MediaName { get; set; }
    #endregion

    #region frame
    public int FrameID { get; set; }
    public int FrameNumber { get; set; }
    public int FrameWidth { get; set; }
    public int FrameHeight { get; set; }
    public int FrameX { get; set; }
    public int FrameY { get; set; }
    public string FrameName { get; set; }
    public string PlaylistName { get; set; }
    #endregion

    #region weather
    public int WeatherSessionID { get; set; }
    public string WeatherName { get; set; }
    #endregion

    #region camera
    public int CameraInstanceID { get; set; }
    public string CameraName { get; set; }
    #endregion

    #region appearance
    public int ViewerRecordID { get; set; }
    public int ViewerNumber { get; set; }
    #endregion

    #region viewer gaze
    public int GazeSessionID { get; set; }
    public string ExpressionName { get; set; }
    public string Gender { get; set; }
    public int Age { get; set; }
    #endregion

    #region times
    /// <summary>
    /// the time at which the media play started
    /// </summary>
    public DateTime StartTime { get; set; }

    /// <summary>
    /// the time at which the media play stopped
    /// </summary>
    public DateTime EndTime { get; set; }

    /// <summary>
    /// the date containing the start and end times
    /// </summary>
    public DateTime FileDate { get; set; }

    /// <summary>
    /// the time of day during which the play occurred
    /// </summary>
    public TimeSpan TimeOfDay { get; set; }

    /// <summary>
    /// Computed on each read, so it follows any change to StartTime or EndTime. It goes negative
    /// when EndTime comes first: a start of 10:00:05 and an end of 10:00:00 give minus five
    /// seconds.
    /// </summary>
    public TimeSpan PlayDuration => EndTime - StartTime;
    #endregion

    /// <summary>
    /// Lists every settable property by hand. A property added to the class must also be added
    /// here, or clones will hold its default value; PlayDuration has no setter and recomputes
    /// itself.
    /// </summary>
    public EmsPlayLog Clone()
    {
        return new()
        {
            DisplayID = this.DisplayID,
            DisplayName = this.DisplayName,
            MediaID = this.MediaID,
            MediaName = this.MediaName,
            FrameID = this.FrameID,
            FrameNumber = this.FrameNumber,
            FrameWidth = this.FrameWidth,
            FrameHeight = this.FrameHeight,
            FrameX = this.FrameX,
            FrameY = this.FrameY,
            FrameName = this.FrameName,
            PlaylistName = this.PlaylistName,
            WeatherSessionID = this.WeatherSessionID,
            WeatherName = this.WeatherName,
            CameraInstanceID = this.CameraInstanceID,
            CameraName = this.CameraName,
            ViewerRecordID = this.ViewerRecordID,
            ViewerNumber = this.ViewerNumber,
            GazeSessionID = this.GazeSessionID,
            ExpressionName = this.ExpressionName,
            Gender = this.Gender,
            Age = this.Age,
            StartTime = this.StartTime,
            EndTime = this.EndTime,
            FileDate = this.FileDate,
            TimeOfDay = this.TimeOfDay
        };
    }
}
