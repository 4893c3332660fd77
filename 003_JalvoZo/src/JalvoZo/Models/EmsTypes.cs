/*
 * Declares the enums shared by the models: event repetition, error codes with display text,
 * analytic value types, player and media kinds, scaling modes, project feature flags, file-system
 * entry kinds and rate types.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace JalvoZo.Models
{
    public enum FbsEventRepeat
    {
        None,
        MultiDay,
        RecurDaily,
        RecurWeekly,
        RecurMonthly,
        RecurYearly
    }

    public enum ErrorCodes
    {
        /// <summary>
        /// Description attributes hold each code's display text; DEPRECATED has none.
        /// </summary>
        [Description("SUCCESS")]
        SUCCESS,
        [Description("UPLOAD FAILED")]
        UPLOAD_FAILED,
        [Description("NO MEDIA")]
        NO_MEDIA, // no media available
        [Description("NOT FOUND")]
        NOT_FOUND,
        [Description("INVALID DEVICE")]
        INVALID_DEVICE,
        [Description("SESSION EXPIRED")]
        SESSION_EXPIRED,
        [Description("INVALID LOGIN")]
        INVALID_LOGIN,
        [Description("EVENT OVERLAP")]
        EVENT_OVERLAP,
        [Description("INVALID TOKEN")]
        INVALID_TOKEN,
        DEPRECATED,
        /// <summary>
        /// Explicit values put UNKNOWN_ERROR at -1 and CUSTOM_ERROR at 32767, outside the implicit
        /// run from SUCCESS = 0 to DEPRECATED = 9.
        /// </summary>
        [Description("UNKNOWN ERROR")]
        UNKNOWN_ERROR = -1,
        [Description("")]
        CUSTOM_ERROR = 32767,
    }

    public enum AnalyticType
    {
        String,
        Integer,
        Decimal,
        Double,
        DateTime,
        TimeSpan
    }

    public enum PlayerType
    {
        None,
        Signage,
        Audio
    }

    public enum MediaType
    {
        Disabled,
        Default,
        SingleFile,
        Playlist
    }

    public enum PlayItemScale
    {
        /// <summary>
        /// Explicit numbers fix each mode's stored value regardless of member order.
        /// </summary>
        [Description("Default")]
        Default = 0,
        [Description("Fit Inside")]
        StretchToFitInsideWithAspectRatio = 1,
        [Description("Crop Excess")]
        StretchToFillWithAspectRatioAndCropExcess = 2,
        [Description("Stretch to Fill")]
        StretchToFillFully = 3,
        [Description("No Scaling")]
        NoScaling = 4
    }

    /// <summary>
    /// Values are distinct bits so features combine, e.g. Analytics | Content = 5.
    /// </summary>
    [Flags]
    public enum ProjectFeatures
    {
        None = 0,
        Analytics = 1,
        Directory = 2,
        Content = 4
    }

    public enum EmsInfoType
    {
        Missing,
        File,
        Directory
    }


    /// <summary>
    /// Flat has no Display name.
    /// </summary>
    public enum FbsRateType
    {
        [Display(Name = "Per Pax")]
        PerPax,
        [Display(Name = "Per Day")]
        PerDay,
        [Display(Name = "Per Bookable Unit")]
        PerBookableUnit,
        Flat
    }
}
