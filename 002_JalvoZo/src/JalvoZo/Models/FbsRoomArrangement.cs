using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
    /// <summary>
    /// A room layout option available to a company's bookings.
    /// </summary>
    public class FbsRoomArrangement
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
        public int RoomArrangementID { get; set; }
        
        public string Arrangement { get; set; }
        
        /// <summary>
        /// Identifier of the company this room arrangement pertains to
        /// </summary>
        public int CompanyID { get; set; }
    }
}
