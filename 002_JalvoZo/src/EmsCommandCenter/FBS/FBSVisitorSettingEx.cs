/*
 * Visitor setting entity whose copy constructor duplicates ID, last assigned seat and last visitor
 * time from another instance.
 */
using JalvoZo.Models;

namespace EmsCommandCenter.FBS
{
    public class FbsVisitorSettingEx : FbsVisitorSetting
   {
        public FbsVisitorSettingEx()
        {
        }

        public FbsVisitorSettingEx(FbsVisitorSettingEx value)
        {
            ID = value.ID;
            LastAssignedSeat = value.LastAssignedSeat;
            LastVisitorTime = value.LastVisitorTime;
        }
   }
}
