/*
 * FbsUser subclass that can be filled from a DataRow of user columns or copied from another
 * instance. Both constructors set the same seven properties.
 */
using EmsCommandCenter.FBS;
using System;
using System.Data;
using System.Text;
using JalvoZo.Models;

namespace EmsCommandCenter.FBS
{
    public class FbsUserEx : FbsUser
   {
        public FbsUserEx()
        {
        }

        public FbsUserEx(DataRow dr)
        {
            UserID = dr["UserID"].GetInt32();
            StaffName = dr["StaffName"].GetString();
            StaffRef = dr["StaffRef"].GetString();
            Username = dr["Username"].GetString();
            Pwd = dr["Pwd"].GetString();
            // A DBNull or any non-DateTime column value becomes null here instead of throwing.
            LastLogin = dr["LastLogin"] as DateTime?;
            AccessGroupID = dr["AccessGroupID"].GetInt32();
        }

        public FbsUserEx(FbsUserEx value)
        {
            UserID = value.UserID;
            StaffName = value.StaffName;
            StaffRef = value.StaffRef;
            Username = value.Username;
            Pwd = value.Pwd;
            LastLogin = value.LastLogin;
            AccessGroupID = value.AccessGroupID;
        }

   }
}
