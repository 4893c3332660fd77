/*
 * Room arrangement entity bound to its company through CompanyID. The copy constructor carries
 * over CompanyID, RoomArrangementID and Arrangement, but not the Company navigation.
 */
using System.ComponentModel.DataAnnotations.Schema;
using EmsCommandWeb.Data;
using JalvoZo.Models;

namespace EmsCommandCenter.FBS
{
    public class FbsRoomArrangementEx : FbsRoomArrangement
   {
        [ForeignKey("CompanyID")]
        public virtual Company Company { get; set; }

        public FbsRoomArrangementEx()
        {
        }

        public FbsRoomArrangementEx(FbsRoomArrangementEx value) 
        {
            CompanyID = value.CompanyID;
            RoomArrangementID = value.RoomArrangementID;
            Arrangement = value.Arrangement;
        }

    }
}
