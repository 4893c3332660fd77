/*
 * Builds the in-memory layout of an EMS playlist document: four DataTable schemas (file header,
 * screen, frames, play items) and a factory that fills each with one default row and groups them
 * in a DataSet named EMSApp. Play items link to their frame through FrameID. The table and column
 * names here are the ones readers look up, such as EMSFile and Comments in the trigger listing, so
 * renaming them breaks those readers.
 */
using System;
using System.Data;
using System.Net.Sockets;

namespace Eltador
{
	/// <summary>
	/// Summary description for EMSFormat.
	/// </summary>
	public class EMSFormat
	{
		/// <summary>
		/// Type.GetType with these full names yields the same types as typeof(string),
		/// typeof(DateTime) and the like.
		/// </summary>
		public static DataTable GetEMSFileSchema()
		{
			DataTable dt = new DataTable("EMSFile");
			dt.Columns.Add("FileName", Type.GetType("System.String"));
			dt.Columns.Add("Author", Type.GetType("System.String"));
			dt.Columns.Add("DateCreated", Type.GetType("System.DateTime"));
			dt.Columns.Add("Comments", Type.GetType("System.String"));
			dt.Columns.Add("ContentType", Type.GetType("System.String"));
			return dt; 
		}

		public static DataTable GetEScreenSchema()
		{
			DataTable dt = new DataTable("EScreen");
			dt.Columns.Add("Wide", Type.GetType("System.Boolean"));
			dt.Columns.Add("Resizable", Type.GetType("System.Boolean"));
			dt.Columns.Add("Width", Type.GetType("System.Int32"));
			dt.Columns.Add("Height", Type.GetType("System.Int32"));
			dt.Columns.Add("BackColorR", Type.GetType("System.Int32"));
			dt.Columns.Add("BackColorG", Type.GetType("System.Int32"));
			dt.Columns.Add("BackColorB", Type.GetType("System.Int32"));
			return dt; 
		}

		public static DataTable GetEFrameSchema()
		{
			DataTable dt = new DataTable("EFrame");
			dt.Columns.Add("FrameID", Type.GetType("System.Int32"));
			dt.Columns.Add("Left", Type.GetType("System.Int32"));
			dt.Columns.Add("Top", Type.GetType("System.Int32"));
			dt.Columns.Add("Width", Type.GetType("System.Int32"));
			dt.Columns.Add("Height", Type.GetType("System.Int32"));
			dt.Columns.Add("Delay", Type.GetType("System.Int32"));
			dt.Columns.Add("Shuffle", Type.GetType("System.Boolean"));
			dt.Columns.Add("Repeat", Type.GetType("System.Int32"));
			return dt; 
		}

		/// <summary>
		/// FrameID holds the EFrame.FrameID a play item belongs to; no DataRelation or constraint
		/// enforces that link.
		/// </summary>
		public static DataTable GetPlayItemSchema()
		{
			DataTable dt = new DataTable("PlayItem");
			dt.Columns.Add("PlayItemID", Type.GetType("System.Int32"));
			dt.Columns.Add("FrameID", Type.GetType("System.Int32"));
			dt.Columns.Add("FileName", Type.GetType("System.String"));
			dt.Columns.Add("Delay", Type.GetType("System.Int32"));
			dt.Columns.Add("Order", Type.GetType("System.Int32"));
			dt.Columns.Add("Scale", Type.GetType("System.Int32"));
			return dt; 
		}

		/// <summary>
		/// Every table receives exactly one row: a 1024x768 black screen that is neither wide nor
		/// resizable, frame 1 covering that whole area with a delay of 10, and play item 1 in frame
		/// 1 pointing at sample.jpg. DateCreated uses local time.
		/// </summary>
		public static DataSet CreateNewEmsFile(string strFilename, string strAuthor)
		{
			DataTable dtEMSFile = GetEMSFileSchema();
			DataRow drEMSFile = dtEMSFile.NewRow();
			drEMSFile["FileName"] = strFilename;
			drEMSFile["Author"] = strAuthor;
			drEMSFile["DateCreated"] = DateTime.Now;
			drEMSFile["Comments"] = "";
			drEMSFile["ContentType"] = "";
			dtEMSFile.Rows.Add(drEMSFile);

			DataTable dtEScreen = GetEScreenSchema();
			DataRow drEScreen = dtEScreen.NewRow();
			drEScreen["Wide"] = false;
			drEScreen["Resizable"] = false;
			drEScreen["Width"] = 1024;
			drEScreen["Height"] = 768;
			drEScreen["BackColorR"] = 0;
			drEScreen["BackColorG"] = 0;
			drEScreen["BackColorB"] = 0;
			dtEScreen.Rows.Add(drEScreen);

			DataTable dtEFrame = GetEFrameSchema();
			DataRow drEFrame = dtEFrame.NewRow();
			drEFrame["FrameID"] = 1;
			drEFrame["Left"] = 0;
			drEFrame["Top"] = 0;
			drEFrame["Width"] = 1024;
			drEFrame["Height"] = 768;
			drEFrame["Delay"] = 10;
			drEFrame["Shuffle"] = false;
			drEFrame["Repeat"] = 0;
			dtEFrame.Rows.Add(drEFrame);

			DataTable dtPlayItem = GetPlayItemSchema();
			DataRow drPlayItem = dtPlayItem.NewRow();
			drPlayItem["PlayItemID"] = 1;
			drPlayItem["FrameID"] = 1;
			drPlayItem["FileName"] = "sample.jpg";
			drPlayItem["Delay"] = 10;
			drPlayItem["Order"] = 1;
			// Scale is never assigned, so it stays DBNull in the new row.
			dtPlayItem.Rows.Add(drPlayItem);

			DataSet ds = new DataSet("EMSApp");
			// Table order in the set is header, screen, frame, play item, so Tables[0] is the
			// header.
			ds.Tables.AddRange(new DataTable[] {dtEMSFile, dtEScreen, dtEFrame, dtPlayItem});
			return ds;
		}
	}
}
