/*
 * Base data for a content asset: key, name, file path, enabled flag, target link, order number,
 * optional start and expiry times, audit timestamps and owning project. ImageUrl turns the stored
 * path into an absolute URL against an API base, using placeholder images for missing files and,
 * in preview mode, for video and analytics files. ResolveUrl writes that URL back into ImageFile.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;

namespace JalvoZo.Models
{
    public class CmsAssetBase
    {
        /// <summary>
        /// The database assigns ID on insert, so a new unsaved object holds 0.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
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

        /// <summary>
        /// Adds the target link in parentheses when one is set; for example, AssetName "Lobby" with
        /// TargetUrl "/promo" gives "Lobby (/promo)".
        /// </summary>
        [Display(Name = "Asset")]
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(TargetUrl)) return $"{AssetName} ({TargetUrl})";
                return AssetName;
            }
        }

        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public DateTime? Removed { get; set; }

        [Display(Name = "Project")]
        public int ProjectID { get; set; }

        /// <summary>
        /// Replaces ImageFile with the non-preview URL and returns the same object for chaining.
        /// Because the stored path is then absolute, a second call would prefix the base again.
        /// </summary>
        public CmsAssetBase ResolveUrl(string apiUrl)
        {
            ImageFile = ImageUrl(apiUrl);
            return this;
        }

        public string ImageUrl(string apiUrl, bool preview = false)
        {
            // TrimEnd strips every trailing slash, so "api//" becomes "api". A null apiUrl throws
            // at EndsWith.
            if (apiUrl.EndsWith("/")) apiUrl = apiUrl.TrimEnd('/');
            if (string.IsNullOrEmpty(ImageFile)) return $"{apiUrl}/assets/images/blank.png";

            if (preview)
            {
                // The extension is compared in lower case, so ".MP4" matches as well.
                // Path.GetExtension takes the text after the last dot, which is how ".dvr-ms" can
                // match.
                switch (Path.GetExtension(ImageFile).ToLower())
                {
                    case ".avi":
                    case ".m4v":
                    case ".mp4":
                    case ".mp4v":
                    case ".m1v":
                    case ".mp2":
                    case ".mpa":
                    case ".mpe":
                    case ".mpeg":
                    case ".mpg":
                    case ".mpv2":
                    case ".ogg":
                    case ".ogv":
                    case ".mov":
                    case ".q5":
                    case ".m2ts":
                    case ".ts":
                    case ".tts":
                    case ".webm":
                    case ".flv":
                    case ".ivf":
                    case ".lsf":
                    case ".lsx":
                    case ".asf":
                    case ".asr":
                    case ".asx":
                    case ".nsc":
                    case ".dvr-ms":
                    case ".wm":
                    case ".wmp":
                    case ".wmv":
                    case ".wmx":
                    case ".wtv":
                    case ".wvx":
                    case ".movie":
                    case ".flr":
                    case ".wrl":
                    case ".wrz":
                    case ".xaf":
                    case ".xof":
                        return $"{apiUrl}/assets/images/video.jpg";
                    case ".pbix":
                        return $"{apiUrl}/assets/images/analytic.png";
                }
            }

            // No slash is inserted here, so ImageFile must start with one: base "api" and
            // "/up/a.png" give "api/up/a.png". Unlisted extensions take this path, and so does
            // every file when preview is false.
            return $"{apiUrl}{ImageFile}";
        }
    }
}
