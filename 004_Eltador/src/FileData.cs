/*
 * Holds a file's name, path, size and last write time, and supplies a comparer that orders such
 * records ascending by one selectable field for sorting file lists.
 */
using System;
using System.Collections.Generic;

namespace Eltador
{
	public class FileData 
	{
		protected string m_FileName;
		protected string m_PathName;
		protected long m_FileSize;
		protected DateTime m_LastModified;

		public string FileName 
		{
			get 
			{
				return m_FileName;
			}
			set 
			{
				m_FileName = value;
			}
		}

		public string PathName 
		{
			get 
			{
				return m_PathName;
			}
			set 
			{
				m_PathName = value;
			}
		}

		public long FileSize 
		{
			get 
			{
				return m_FileSize;
			}
			set 
			{
				m_FileSize = value;
			}
		}

		public DateTime LastModified 
		{
			get 
			{
				return m_LastModified;
			}
			set 
			{
				m_LastModified = value;
			}
		}
	}

	public class CompareFileData : System.Collections.Generic.IComparer<FileData> 
	{
		public enum SortOrder 
		{
			sFilename = 0,
			sSize = 1,
			sLastModified = 2
		}
		/// <summary>
		/// Defaults to sFilename, the zero value, when not set; a value outside the enum makes
		/// every pair compare equal.
		/// </summary>
		public SortOrder SortField;
		int IComparer<FileData>.Compare(FileData fdx, FileData fdy) 
		{
			switch(SortField) 
			{
				case SortOrder.sFilename:
					// String.CompareTo compares by the current culture, not ordinally.
					return fdx.FileName.CompareTo(fdy.FileName);
				case SortOrder.sSize:
					return fdx.FileSize.CompareTo(fdy.FileSize);
				case SortOrder.sLastModified:
					return fdx.LastModified.CompareTo(fdy.LastModified);
				default:
					return 0;
			}
		}
	}
}
