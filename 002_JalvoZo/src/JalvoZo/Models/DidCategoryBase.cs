/*
 * A directory category with a code, display name, per-language names, an optional image and
 * reserved row counts, ordered by sequence number and scoped to a project. ImageUrl builds an
 * image address under an API base and falls back to a blank placeholder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
    public class DidCategoryBase
    {
		[DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
		public int ID { get; set; }
		
		public string Code { get; set; }

		[Display(Name = "Category Name")]
		public string CategoryName { get; set; }
		
		/// <summary>
		/// Keys and values are plain strings; no format for the language key is enforced here.
		/// </summary>
		public Dictionary<string, string> LanguageNames { get; set; }
		
		[Display(Name = "Image")]
		public string ImageFile { get; set; }
		
		[Display(Name = "Show Image")]
		public bool ShowImage { get; set; }

		[Display(Name = "Reserved Data Rows")]
		public int ReserveDataRows { get; set; }

		[Display(Name = "Reserved Blank Rows")]
		public int ReserveBlankRows { get; set; }

		[Display(Name = "Category")]
		public string DisplayName
		{
			// Example: CategoryName "Cardiology" and Code "C01" give "Cardiology (C01)".
			get { return this.CategoryName + " (" + this.Code + ")"; }
		}

		[Display(Name = "Sequence Number")]
		public int SequenceNumber { get; set; }
		public bool Unknown { get; set; }
		public bool Enabled { get; set; }
		
		public DateTime Created { get; set; }
		public DateTime Modified { get; set; }
		public DateTime? Removed { get; set; }

		[Display(Name = "Project")]
		public int ProjectID { get; set; }

		public string ImageUrl(string apiUrl)
		{
			// Trailing slashes are trimmed and ImageFile is appended without a separator, so the
			// stored path is expected to begin with "/".
			if (apiUrl.EndsWith("/")) apiUrl = apiUrl.TrimEnd('/');
			
			if (string.IsNullOrEmpty(ImageFile)) return apiUrl + "/assets/images/blank.png";
			return apiUrl + ImageFile;
		}
	}
}
