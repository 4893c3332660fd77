/*
 * Seat entity whose copy constructor duplicates ID, seat name, block, number and sort order from
 * another seat.
 */
using JalvoZo.Models;

namespace EmsCommandCenter.FBS
{
    public class FbsSeatEx : FbsSeat
    {
        public FbsSeatEx()
        {
        }

        public FbsSeatEx(FbsSeatEx value) 
        {
            ID = value.ID;
            SeatName = value.SeatName;
            Block = value.Block;
            Number = value.Number;
            SortOrder = value.SortOrder;
        }
    }
}
