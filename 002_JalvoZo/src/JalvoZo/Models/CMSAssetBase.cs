/*
 * A stored CMS asset with ordering, scheduling and removal dates, plus helpers that turn its
 * relative ImageFile path into a URL under a given API base. ImageUrl either falls back to a
 * placeholder image or appends the stored path, and ResolveUrl writes that URL back into
 * ImageFile.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;

namespace JalvoZo.Models
{
	public class CmsAssetBase
	{
		/// <summary>
		/// Matched against the lowercased extension, so ".MP4" counts as video.
		/// </summary>
		private static readonly string[] ValidVideoExtensions = new[] {
			".avi", ".m4v", ".mp4", ".mp4v", ".m1v", ".mp2", ".mpa", ".mpe", ".mpeg", ".mpg", ".mpv2", ".ogg", ".ogv", ".mov", ".q5", ".m2ts", ".ts", ".tts",
			".webm", ".flv", ".ivf", ".lsf", ".lsx", ".asf", ".asr", ".asx", ".nsc", ".dvr-ms", ".wm", ".wmp", ".wmv", ".wmx", ".wtv", ".wvx", ".movie", ".flr", ".wrl", ".wrz", ".xaf", ".xof"
		};
		
		[DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
		public int ID { get; set; }
		
		[Display(Name = "Asset Name"), Required]
		public string AssetName { get; set; }
		
		[Display(Name = "Asset")]
		public string ImageFile { get; set; }
		
		[Display(Name = "Enabled")]
		public bool Enabled { get; set; }
		
		[Display(Name = "Target URL")]
		public string TargetUrl { get; set; }
		
		[Display(Name = "Sequence Number")]
		public int SeqNo { get; set; }
		public DateTime? Expiry { get; set; }
		
		[Display(Name = "Start Time")]
		public DateTime? StartTime { get; set; }
		
		[Display(Name = "Asset")]
		public string DisplayName
		{
			get
			{
				if (!string.IsNullOrEmpty(TargetUrl)) return AssetName + " (" + TargetUrl + ")";
				else return AssetName;
			}
		}
		
		public DateTime Created { get; set; }
		public DateTime Modified { get; set; }
		public DateTime? Removed { get; set; }
		
		[Display(Name = "Project")]
		public int ProjectID { get; set; }

		/// <summary>
		/// Changes and returns this same instance; afterwards ImageFile holds the full URL instead
		/// of the stored path.
		/// </summary>
		public CmsAssetBase ResolveUrl(string apiUrl)
		{
			ImageFile = ImageUrl(apiUrl);
			return this;
		}
		public string ImageUrl(string apiUrl, bool preview = false)
		{
			// TrimEnd removes every trailing slash, so "api//" becomes "api"; apiUrl must not be
			// null.
			if (apiUrl.EndsWith("/")) apiUrl = apiUrl.TrimEnd('/');
			
			if (string.IsNullOrEmpty(ImageFile)) return apiUrl + "/assets/images/blank.png";
			if (preview)
			{
				string ext = Path.GetExtension(ImageFile).ToLower();
				if (ValidVideoExtensions.Contains(ext)) return apiUrl + "/assets/images/video.jpg";
				if (ext == ".pbix") return apiUrl + "/assets/images/analytic.png";
			}
			// The path is appended with no separator, so a stored "/media/a.png" under "api"
			// yields "api/media/a.png".
			return apiUrl + ImageFile;
		}
	}
}
