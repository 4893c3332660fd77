/*
 * Matches displays from an exported list to the current database by PlayerID within one display
 * group, and exports the Display table's group, display and player IDs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;

namespace EmsCommandCenter
{
    public class DisplayOperations
    {
        /// <summary>
        /// Reads ems_display.xml from the group's work folder, loading its schema first when
        /// present so column types come from the schema. Returns a map from old DisplayID to
        /// current DisplayID for each row whose PlayerID has a display in this group. A missing
        /// data file gives an empty map, and rows with no match (ID 0) are skipped. A repeated old
        /// DisplayID makes Add throw.
        /// </summary>
        public static async Task<Dictionary<int, int>> Import(int displayGroupID)
        {
            Dictionary<int, int> oldToNewMap = new Dictionary<int, int>();
            string schemaFileName = Path.Combine(GlobalSettings.WorkFolder, $"DISPLAY_GROUP_{displayGroupID}\\ems_display_schema.xml");
            string dataFileName = Path.Combine(GlobalSettings.WorkFolder, $"DISPLAY_GROUP_{displayGroupID}\\ems_display.xml");
            if (File.Exists(dataFileName))
            {
                DataSet data = new DataSet();
                if(File.Exists(schemaFileName))
                    data.ReadXmlSchema(schemaFileName);
                data.ReadXml(dataFileName);
                foreach (DataRow dr in data.Tables[0].Rows)
                {
                    int playerID = dr["PlayerID"].GetInt32();
                    int oldDisplayID = dr["DisplayID"].GetInt32();
                    int newDisplayID = await SelectDisplayIDFromPlayerID(playerID, displayGroupID);
                    if (newDisplayID != 0)
                        oldToNewMap.Add(oldDisplayID, newDisplayID);
                }
            }

            return oldToNewMap;
        }
        /// <summary>
        /// Covers all groups, with only the three ID columns that Import reads.
        /// </summary>
        public static async Task<DataSet> ExportDisplays()
        {
            DataSet ds = new DataSet();
            await SqlOperations.Fill(ds, $"select DisplayGroupID, DisplayID, PlayerID from Display");
            return ds;
        }

        /// <summary>
        /// COD PlayerID'ye göre Display ara DİSPLAY TABLO
        /// </summary>
        /// <param name="playerID">Aranan "Oynatıcı Kimliği"</param>
        /// <returns>PlayerID Sabitlenmiş ekranın "Ekran Kimliği". Ekran bulunmadığı zaman geri dön 0</returns>
        public static async Task<int> SelectDisplayIDFromPlayerID(int playerID, int displayGroupID)
        {
            // The group filter means the same PlayerID in another group never matches.
            return await SqlOperations.GetID(
                $"SELECT DisplayID FROM Display WHERE PlayerID = @PlayerID AND DisplayGroupID = @DisplayGroupID",
                new SqlParameter("@PlayerID", playerID), new SqlParameter("@DisplayGroupID", displayGroupID)
                );
        }
    }
}
