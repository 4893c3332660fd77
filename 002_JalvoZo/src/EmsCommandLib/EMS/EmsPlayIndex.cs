using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace EmsCommandLib.EMS
{
    /// <summary>
    /// Tracks when a display's trigger index file for a given date was last pulled from the client.
    /// </summary>
    public class EmsPlayIndex
    {
        public int DisplayID { get; set; }

        //trigger index (idx) files
        //they are sent to the clients with the standard SendFile process
        //they are collected with the standard GetAllFiles process
        [Column(TypeName = "date")]
        public DateTime FileDate { get; set; }

        /// <summary>
        /// Stored with time of day, unlike FileDate which keeps only the date part.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime LastRetrieved { get; set; }
    }
}
