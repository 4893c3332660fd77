/*
 * Visitor entity with a Seat navigation property. The copy constructor copies the scalar fields,
 * including SeatID, but leaves Seat null.
 */
using JalvoZo.Models;

namespace EmsCommandCenter.FBS
{
    public class FbsVisitorEx : FbsVisitor
    {
        public virtual FbsSeatEx Seat { get; set; }

        public FbsVisitorEx()
        {
        }

        public FbsVisitorEx(FbsVisitorEx value)
        {
            ID = value.ID;
            Name = value.Name;
            PhoneNo = value.PhoneNo;
            TimeStamp = value.TimeStamp;
            SeatID = value.SeatID;
        }
    }
}
