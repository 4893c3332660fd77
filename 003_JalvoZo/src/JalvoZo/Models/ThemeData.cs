/*
 * Holds one theme: colours for each screen area, font settings for each area, uploaded image
 * names, and the formats and layout numbers for the Fbs directory, facility and floor screens.
 * Each colour is stored as separate int red, green and blue channels, and a paired hex string
 * property reads and writes those channels. Named font sizes and style flags are turned into
 * HTML-ready strings by read-only properties. Entity Framework's NotMapped keeps every derived
 * string out of the database, so only the channel ints and plain values are persisted. CopyFrom
 * moves a whole theme onto an existing instance through the hex string properties and
 * HtmlFormat.CopyFrom.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models
{
	/// <summary>
	/// Container object for all theme properties.
	/// </summary>
	public class ThemeData
	{
		/// <summary>
		/// Folder prefix for uploaded icon file names; IconUrl prepends it, so "logo.png" becomes
		/// "uploads/logo.png".
		/// </summary>
		public const string ICON_PATH = "uploads/";
		/// <summary>
		/// Folder prefix for the Fbs background and border uploads; it holds the same text as
		/// ICON_PATH, so all uploads resolve into one folder.
		/// </summary>
		public const string FBS_UPLOAD_PATH = "uploads/";
		/// <summary>
		/// Each colour is kept as three int channels so the database stores plain numbers; the hex
		/// string properties further down read and write them. These defaults make AppForeColor
		/// read "#81599F".
		/// </summary>
		public int AppForeRed { get; set; } = 129;
		public int AppForeGreen { get; set; } = 89;
		public int AppForeBlue { get; set; } = 159;
		/// <summary>
		/// Channels with no initializer start at 0, so the application background and the section
		/// foreground default to black, "#000000".
		/// </summary>
		public int AppBackRed { get; set; }
		public int AppBackGreen { get; set; }
		public int AppBackBlue { get; set; }
		/// <summary>
		/// The section background defaults to white, "#FFFFFF".
		/// </summary>
		public int SectionBackRed { get; set; } = 255;
		public int SectionBackGreen { get; set; } = 255;
		public int SectionBackBlue { get; set; } = 255;
		public int SectionForeRed { get; set; }
		public int SectionForeGreen { get; set; }
		public int SectionForeBlue { get; set; }
		/// <summary>
		/// Title defaults read as background "#9BCCFD" and foreground "#0074DD"; main, footer and
		/// title foregrounds share the 0, 116, 221 default.
		/// </summary>
		public int TitleBackRed { get; set; } = 155;
		public int TitleBackGreen { get; set; } = 204;
		public int TitleBackBlue { get; set; } = 253;
		public int TitleForeRed { get; set; }
		public int TitleForeGreen { get; set; } = 116;
		public int TitleForeBlue { get; set; } = 221;
		public int MainBackRed { get; set; } = 224;
		public int MainBackGreen { get; set; } = 224;
		public int MainBackBlue { get; set; } = 224;
		public int MainForeRed { get; set; }
		public int MainForeGreen { get; set; } = 116;
		public int MainForeBlue { get; set; } = 221;
		public int SelectedBackRed { get; set; } = 54;
		public int SelectedBackGreen { get; set; } = 214;
		public int SelectedBackBlue { get; set; } = 231;
		public int SelectedForeRed { get; set; }
		public int SelectedForeGreen { get; set; }
		public int SelectedForeBlue { get; set; }
		public int FooterBackRed { get; set; } = 155;
		public int FooterBackGreen { get; set; } = 116;
		public int FooterBackBlue { get; set; } = 253;
		public int FooterForeRed { get; set; }
		public int FooterForeGreen { get; set; } = 116;
		public int FooterForeBlue { get; set; } = 221;

		/// <summary>
		/// NotMapped keeps this derived string out of the Entity Framework model; only the three
		/// int channels above are persisted. DisplayName supplies the label shown for the field.
		/// </summary>
		[NotMapped]
		[DisplayName("Application Background Color")]
		public string AppBackColor
		{
			// X2 pads each channel to two uppercase hex digits, so 0, 128, 255 gives "#0080FF".
			// Only the setter's two-digit parse bounds a channel to 0–255; a value assigned
			// directly to an int channel, such as 256, prints as "100" and lengthens the string.
			get { return string.Format("#{0:X2}{1:X2}{2:X2}", AppBackRed, AppBackGreen, AppBackBlue); }
			// Parsing is partial and never throws on bad digits: each two-character pair updates
			// its channel only if the string is long enough and the pair parses as hex, otherwise
			// that channel keeps its old value. "#FF8000" sets 255, 128, 0; "#12" sets only red,
			// to 18; "#zz8000" leaves red unchanged. A null value throws from StartsWith.
			set
			{
				// The leading "#" is optional; stripping it lets "FF8000" and "#FF8000" parse
				// alike.
				if(value.StartsWith("#")) {
					value = value.Substring(1);
				}
				int n;
				// HexNumber with InvariantCulture accepts 0–9 and A–F in either case, without a
				// "0x" prefix; any characters after the sixth are ignored.
				if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n)) {
					AppBackRed = n;
				}
				if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n)) {
					AppBackGreen = n;
				}
				if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n)) {
					AppBackBlue = n;
				}
			}
		}
		/// <summary>
		/// Same parse-and-format steps as AppBackColor, writing the application foreground
		/// channels.
		/// </summary>
		[NotMapped]
		[DisplayName("Application Foreground Color")]
		public string AppForeColor
		{
			get { return string.Format("#{0:X2}{1:X2}{2:X2}", AppForeRed, AppForeGreen, AppForeBlue); }
			set
			{
				if (value.StartsWith("#"))
				{
					value = value.Substring(1);
				}
				int n;
				if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					AppForeRed = n;
				}
				if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					AppForeGreen = n;
				}
				if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					AppForeBlue = n;
				}
			}
		}
		/// <summary>
		/// Starting face for every area's Font property below.
		/// </summary>
		const string DEFAULT_FONT = "Tahoma";

		/// <summary>
		/// Turns a size name into a point string for HTML. Known names map to fixed sizes, for
		/// example "Header" to "46pt", while "Default" and "Body" both give "14pt". Anything else
		/// is treated as a number and suffixed, so "18" becomes "18pt". The match is
		/// case-sensitive, so "body" becomes "bodypt", and null concatenates to just "pt".
		/// </summary>
		private string NameSizeToPoint(string name)
		{
			switch(name)
			{
				case "Default":
					return "14pt";
				case "Micro":
					return "16pt";
				case "Small":
					return "19pt";
				case "Medium":
					return "23pt";
				case "Large":
					return "32pt";
				case "Body":
					return "14pt";
				case "Header":
					return "46pt";
				case "Title":
					return "24pt";
				case "Subtitle":
					return "20pt";
				case "Caption":
					return "12pt";
				default:
					return name + "pt";
			}
		}

		/// <summary>
		/// Plain stored text; Display and DisplayName attributes only label the field.
		/// </summary>
		[DisplayName("Application Font Face")]
		public string AppFont { get; set; } = DEFAULT_FONT;
		/// <summary>
		/// The size is stored as a name understood by NameSizeToPoint, not as a number.
		/// </summary>
		[DisplayName("Application Font Size")]
		public string AppSize { get; set; } = "Default";
		/// <summary>
		/// Recomputed on every read from AppSize, so it follows any change to AppSize immediately;
		/// "Default" yields "14pt".
		/// </summary>
		[NotMapped]
		public string AppSizeHtml { get { return NameSizeToPoint(AppSize); } }
		
		[DisplayName("Bold")]
		public bool AppBold { get; set; }
		[DisplayName("Italic")]
		public bool AppItalic { get; set; }
		[DisplayName("Underline")]
		public bool AppUnderline { get; set; }
		/// <summary>
		/// Joins the set flags with commas and trims the trailing one: bold and italic give
		/// "Bold,Italic", bold alone "Bold", neither an empty string.
		/// </summary>
		[NotMapped]
		public string AppStyles { get { return ((AppBold ? "Bold," : "") + (AppItalic ? "Italic," : "")).TrimEnd(','); } }
		/// <summary>
		/// Underline is reported apart from weight and slant, as a decoration; the result is
		/// "Underline" or an empty string.
		/// </summary>
		[NotMapped]
		public string AppDecoration { get { return(AppUnderline ? "Underline" : ""); } }

		/// <summary>
		/// Section background, parsed and formatted the same way as AppBackColor.
		/// </summary>
		[NotMapped]
		[DisplayName("Section Background Color")]
		public string SectionBackColor
		{
			get { return string.Format("#{0:X2}{1:X2}{2:X2}", SectionBackRed, SectionBackGreen, SectionBackBlue); }
			set
			{
				if (value.StartsWith("#"))
				{
					value = value.Substring(1);
				}
				int n;
				if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					SectionBackRed = n;
				}
				if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					SectionBackGreen = n;
				}
				if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					SectionBackBlue = n;
				}
			}
		}
		/// <summary>
		/// Section foreground, same pair-by-pair parse; defaults read "#000000".
		/// </summary>
		[NotMapped]
		[DisplayName("Section Foreground Color")]
		public string SectionForeColor
		{
			get { return string.Format("#{0:X2}{1:X2}{2:X2}", SectionForeRed, SectionForeGreen, SectionForeBlue); }
			set
			{
				if (value.StartsWith("#"))
				{
					value = value.Substring(1);
				}
				int n;
				if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					SectionForeRed = n;
				}
				if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					SectionForeGreen = n;
				}
				if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					SectionForeBlue = n;
				}
			}
		}
		/// <summary>
		/// Section text starts with the "Body" size, which NameSizeToPoint turns into "14pt".
		/// </summary>
		[DisplayName("Section Font Face")]
		public string SectionFont { get; set; } = DEFAULT_FONT;
		[DisplayName("Section Font Face")]
		public string SectionSize { get; set; } = "Body";
		[NotMapped]
		public string SectionSizeHtml { get { return NameSizeToPoint(SectionSize); } }
		[DisplayName("Bold")]
		public bool SectionBold { get; set; }
		[DisplayName("Italic")]
		public bool SectionItalic { get; set; }
		[DisplayName("Underline")]
		public bool SectionUnderline { get; set; }
		/// <summary>
		/// Same comma-joined weight and slant list as AppStyles, built from the section flags.
		/// </summary>
		[NotMapped]
		public string SectionStyles { get { return ((SectionBold ? "Bold," : "") + (SectionItalic ? "Italic," : "")).TrimEnd(','); } }
		[NotMapped]
		public string SectionDecoration { get { return (SectionUnderline ? "Underline" : ""); } }


		/// <summary>
		/// Title background; its setter updates only the channels whose hex pair is present and
		/// valid.
		/// </summary>
		[NotMapped]
		[DisplayName("Title Background Color")]
		public string TitleBackColor
		{
			get { return string.Format("#{0:X2}{1:X2}{2:X2}", TitleBackRed, TitleBackGreen, TitleBackBlue); }
			set
			{
				if (value.StartsWith("#"))
				{
					value = value.Substring(1);
				}
				int n;
				if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					TitleBackRed = n;
				}
				if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					TitleBackGreen = n;
				}
				if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					TitleBackBlue = n;
				}
			}
		}
		/// <summary>
		/// Title foreground, same parse pattern.
		/// </summary>
		[NotMapped]
		[DisplayName("Title Foreground Color")]
		public string TitleForeColor
		{
			get { return string.Format("#{0:X2}{1:X2}{2:X2}", TitleForeRed, TitleForeGreen, TitleForeBlue); }
			set
			{
				if (value.StartsWith("#"))
				{
					value = value.Substring(1);
				}
				int n;
				if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					TitleForeRed = n;
				}
				if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					TitleForeGreen = n;
				}
				if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					TitleForeBlue = n;
				}
			}
		}
		[DisplayName("Title Font Face")]
		public string TitleFont { get; set; } = DEFAULT_FONT;
		/// <summary>
		/// The "Title" size name maps to "24pt".
		/// </summary>
		[DisplayName("Title Font Size")]
		public string TitleSize { get; set; } = "Title";
		/// <summary>
		/// Recomputed from TitleSize on each read.
		/// </summary>
		[NotMapped]
		public string TitleSizeHtml { get { return NameSizeToPoint(TitleSize); } }
		[DisplayName("Bold")]
		public bool TitleBold { get; set; }
		[DisplayName("Italic")]
		public bool TitleItalic { get; set; }
		[DisplayName("Underline")]
		public bool TitleUnderline { get; set; }
		[NotMapped]
		public string TitleStyles { get { return ((TitleBold ? "Bold," : "") + (TitleItalic ? "Italic," : "")).TrimEnd(','); } }
		[NotMapped]
		public string TitleDecoration { get { return (TitleUnderline ? "Underline" : ""); } }

		/// <summary>
		/// Main background, same parse pattern; defaults read "#E0E0E0".
		/// </summary>
		[NotMapped]
		[DisplayName("Main Background Color")]
		public string MainBackColor
		{
			get { return string.Format("#{0:X2}{1:X2}{2:X2}", MainBackRed, MainBackGreen, MainBackBlue); }
			set
			{
				if (value.StartsWith("#"))
				{
					value = value.Substring(1);
				}
				int n;
				if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					MainBackRed = n;
				}
				if (value.Length >= 4 && value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					MainBackGreen = n;
				}
				if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					MainBackBlue = n;
				}
			}
		}
		/// <summary>
		/// Main foreground; defaults read "#0074DD".
		/// </summary>
		[NotMapped]
		[DisplayName("Main Foreground Color")]
		public string MainForeColor
		{
			get { return string.Format("#{0:X2}{1:X2}{2:X2}", MainForeRed, MainForeGreen, MainForeBlue); }
			set
			{
				if (value.StartsWith("#"))
				{
					value = value.Substring(1);
				}
				int n;
				if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					MainForeRed = n;
				}
				if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					MainForeGreen = n;
				}
				if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					MainForeBlue = n;
				}
			}
		}
		[DisplayName("Main Font Face")]
		public string MainFont { get; set; } = DEFAULT_FONT;
		/// <summary>
		/// Main text starts at "Body", which is "14pt".
		/// </summary>
		[DisplayName("Main Font Face")]
		public string MainSize { get; set; } = "Body";
		[NotMapped]
		public string MainSizeHtml { get { return NameSizeToPoint(MainSize); } }
		[DisplayName("Bold")]
		public bool MainBold { get; set; }
		[DisplayName("Italic")]
		public bool MainItalic { get; set; }
		[DisplayName("Underline")]
		public bool MainUnderline { get; set; }
		[NotMapped]
		public string MainStyles { get { return ((MainBold ? "Bold," : "") + (MainItalic ? "Italic," : "")).TrimEnd(','); } }
		[NotMapped]
		public string MainDecoration { get { return (MainUnderline ? "Underline" : ""); } }

		/// <summary>
		/// Selected-item background; defaults read "#36D6E7", with the selected foreground
		/// defaulting to black.
		/// </summary>
		[NotMapped]
		[DisplayName("Selected Background Color")]
		public string SelectedBackColor
		{
			get { return string.Format("#{0:X2}{1:X2}{2:X2}", SelectedBackRed, SelectedBackGreen, SelectedBackBlue); }
			set
			{
				if (value.StartsWith("#"))
				{
					value = value.Substring(1);
				}
				int n;
				if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					SelectedBackRed = n;
				}
				if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					SelectedBackGreen= n;
				}
				if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					SelectedBackBlue = n;
				}
			}
		}
		/// <summary>
		/// Selected-item foreground, same pair-by-pair parse.
		/// </summary>
		[NotMapped]
		[DisplayName("Selected Foreground Color")]
		public string SelectedForeColor
		{
			get { return string.Format("#{0:X2}{1:X2}{2:X2}", SelectedForeRed, SelectedForeGreen, SelectedForeBlue); }
			set
			{
				if (value.StartsWith("#"))
				{
					value = value.Substring(1);
				}
				int n;
				if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					SelectedForeRed = n;
				}
				if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					SelectedForeGreen = n;
				}
				if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					SelectedForeBlue = n;
				}
			}
		}
		[DisplayName("Selected Font Face")]
		public string SelectedFont { get; set; } = DEFAULT_FONT;
		/// <summary>
		/// Selected text starts at "Body", "14pt".
		/// </summary>
		[DisplayName("Selected Font Size")]
		public string SelectedSize { get; set; } = "Body";
		[NotMapped]
		public string SelectedSizeHtml { get { return NameSizeToPoint(SelectedSize); } }
		[DisplayName("Bold")]
		public bool SelectedBold { get; set; }
		[DisplayName("Italic")]
		public bool SelectedItalic { get; set; }
		[DisplayName("Underline")]
		public bool SelectedUnderline { get; set; }
		[NotMapped]
		public string SelectedStyles { get { return ((SelectedBold ? "Bold," : "") + (SelectedItalic ? "Italic," : "")).TrimEnd(','); } }
		[NotMapped]
		public string SelectedDecoration { get { return (SelectedUnderline ? "Underline" : ""); } }

		/// <summary>
		/// Footer background; defaults read "#9B74FD".
		/// </summary>
		[NotMapped]
		[DisplayName("Footer Background Color")]
		public string FooterBackColor
		{
			get { return string.Format("#{0:X2}{1:X2}{2:X2}", FooterBackRed, FooterBackGreen, FooterBackBlue); }
			set
			{
				if (value.StartsWith("#"))
				{
					value = value.Substring(1);
				}
				int n;
				if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FooterBackRed = n;
				}
				if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FooterBackGreen = n;
				}
				if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FooterBackBlue = n;
				}
			}
		}
		/// <summary>
		/// Footer foreground, same parse pattern.
		/// </summary>
		[NotMapped]
		[DisplayName("Footer Foreground Color")]
		public string FooterForeColor
		{
			get { return string.Format("#{0:X2}{1:X2}{2:X2}", FooterForeRed, FooterForeGreen, FooterForeBlue); }
			set
			{
				if (value.StartsWith("#"))
				{
					value = value.Substring(1);
				}
				int n;
				if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FooterForeRed = n;
				}
				if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FooterForeGreen = n;
				}
				if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FooterForeBlue = n;
				}
			}
		}
		[DisplayName("Footer Font Face")]
		public string FooterFont { get; set; } = DEFAULT_FONT;
		/// <summary>
		/// Footer text starts at "Subtitle", which maps to "20pt".
		/// </summary>
		[DisplayName("Footer Font Size")]
		public string FooterSize { get; set; } = "Subtitle";
		[NotMapped]
		public string FooterSizeHtml { get { return NameSizeToPoint(FooterSize); } }
		[DisplayName("Bold")]
		public bool FooterBold { get; set; }
		[DisplayName("Italic")]
		public bool FooterItalic { get; set; }
		[DisplayName("Underline")]
		public bool FooterUnderline { get; set; }
		[NotMapped]
		public string FooterStyles { get { return ((FooterBold ? "Bold," : "") + (FooterItalic ? "Italic," : "")).TrimEnd(','); } }
		[NotMapped]
		public string FooterDecoration { get { return (FooterUnderline ? "Underline" : ""); } }

		/// <summary>
		/// Name of the uploaded icon file, relative to ICON_PATH; null or empty selects the bundled
		/// default image.
		/// </summary>
		public string IconFile { get; set; }
		public string IconHash { get; set; }
		/// <summary>
		/// Prefixes "~/", the ASP.NET notation for an application-root-relative path: "logo.png"
		/// yields "~/uploads/logo.png", and an unset icon yields "~/images/app_logo.png".
		/// </summary>
		[NotMapped]
		public string RelativeIconUrl { get{ return "~/" + this.IconUrl; } }
		[NotMapped]
		public string IconUrl
		{
			get
			{
				// IsNullOrEmpty treats null and "" alike, so both fall back to the default logo.
				if (!String.IsNullOrEmpty(IconFile))
				{
					return ICON_PATH + IconFile;
				}
				else
				{
					return "images/app_logo.png";
				}
			}
		}

		/// <summary>
		/// Copies every theme setting from source onto this instance in place. Colours pass through
		/// the hex string properties, so each channel is re-parsed from its two-digit form; the Fbs
		/// active colours use the eight-digit form so alpha comes across too. The icon, background
		/// and border file names and hashes are not copied, so this instance keeps its own images.
		/// A null source throws on the first read.
		/// </summary>
		public void CopyFrom(ThemeData source)
		{
			// Reading source's hex string and assigning it here runs this instance's setter, which
			// fills all three channels because the getter always produces six digits for channels
			// in 0–255.
			this.AppBackColor = source.AppBackColor;
			this.AppForeColor = source.AppForeColor;
			this.SectionBackColor = source.SectionBackColor;
			this.SectionForeColor = source.SectionForeColor;
			this.TitleBackColor = source.TitleBackColor;
			this.TitleForeColor = source.TitleForeColor;
			this.MainBackColor = source.MainBackColor;
			this.MainForeColor = source.MainForeColor;
			this.SelectedBackColor = source.SelectedBackColor;
			this.SelectedForeColor = source.SelectedForeColor;
			this.FooterBackColor = source.FooterBackColor;
			this.FooterForeColor = source.FooterForeColor;

			// Font face, size name and the three style flags are copied per area; the derived
			// Html, Styles and Decoration strings need no copying because they are computed on
			// read.
			this.AppFont = source.AppFont;
			this.AppSize = source.AppSize;
			this.AppBold = source.AppBold;
			this.AppItalic = source.AppItalic;
			this.AppUnderline = source.AppUnderline;

			this.SectionFont = source.SectionFont;
			this.SectionSize = source.SectionSize;
			this.SectionBold = source.SectionBold;
			this.SectionItalic = source.SectionItalic;
			this.SectionUnderline = source.SectionUnderline;
			
			this.TitleFont = source.TitleFont;
			this.TitleSize = source.TitleSize;
			this.TitleBold = source.TitleBold;
			this.TitleItalic = source.TitleItalic;
			this.TitleUnderline = source.TitleUnderline;
			
			this.MainFont = source.MainFont;
			this.MainSize = source.MainSize;
			this.MainBold = source.MainBold;
			this.MainItalic = source.MainItalic;
			this.MainUnderline = source.MainUnderline;
			
			this.SelectedFont = source.SelectedFont;
			this.SelectedSize = source.SelectedSize;
			this.SelectedBold = source.SelectedBold;
			this.SelectedItalic = source.SelectedItalic;
			this.SelectedUnderline = source.SelectedUnderline;
			
			this.FooterFont = source.FooterFont;
			this.FooterSize = source.FooterSize;
			this.FooterBold = source.FooterBold;
			this.FooterItalic = source.FooterItalic;
			this.FooterUnderline = source.FooterUnderline;
			// Each HtmlFormat is created here if missing and then filled through its own CopyFrom,
			// so this instance keeps its own objects and never holds a reference to one of
			// source's.
			if(this.FbsDirectoryTitle == null)
			{
				this.FbsDirectoryTitle = new HtmlFormat();
			}
			this.FbsDirectoryTitle.CopyFrom(source.FbsDirectoryTitle);
			if (this.FbsDirectoryEvent == null)
			{
				this.FbsDirectoryEvent = new HtmlFormat();
			}
			this.FbsDirectoryEvent.CopyFrom(source.FbsDirectoryEvent);
			if (this.FbsDirectoryFacility == null)
			{
				this.FbsDirectoryFacility = new HtmlFormat();
			}
			this.FbsDirectoryFacility.CopyFrom(source.FbsDirectoryFacility);
			if (this.FbsDirectoryTime == null)
			{
				this.FbsDirectoryTime = new HtmlFormat();
			}
			this.FbsDirectoryTime.CopyFrom(source.FbsDirectoryTime);
			if (this.FbsDirectoryPageNo == null)
			{
				this.FbsDirectoryPageNo = new HtmlFormat();
			}
			this.FbsDirectoryPageNo.CopyFrom(source.FbsDirectoryPageNo);
			// The directory and floor blocks also copy page size and active colour; the facility
			// block has neither.
			this.FbsDirectoryBackgroundWidth = source.FbsDirectoryBackgroundWidth;
			this.FbsDirectoryBackgroundHeight = source.FbsDirectoryBackgroundHeight;
			this.FbsDirectoryEventWidth= source.FbsDirectoryEventWidth;
			this.FbsDirectoryPageSize = source.FbsDirectoryPageSize;
			// The eight-digit getter includes alpha and the setter reads it back, so transparency
			// survives the copy.
			this.FbsDirectoryActiveBackColor = source.FbsDirectoryActiveBackColor;

			// The facility screen has four formats, with no page-number format, and each is copied
			// into this instance's own object.
			if (this.FbsFacilityTitle == null)
			{
				this.FbsFacilityTitle = new HtmlFormat();
			}
			this.FbsFacilityTitle.CopyFrom(source.FbsFacilityTitle);
			if (this.FbsFacilityEvent == null)
			{
				this.FbsFacilityEvent = new HtmlFormat();
			}
			this.FbsFacilityEvent.CopyFrom(source.FbsFacilityEvent);
			if (this.FbsFacilityName == null)
			{
				this.FbsFacilityName = new HtmlFormat();
			}
			this.FbsFacilityName.CopyFrom(source.FbsFacilityName);
			if (this.FbsFacilityTime == null)
			{
				this.FbsFacilityTime = new HtmlFormat();
			}
			this.FbsFacilityTime.CopyFrom(source.FbsFacilityTime);
			this.FbsFacilityBackgroundWidth= source.FbsFacilityBackgroundWidth;
			this.FbsFacilityBackgroundHeight= source.FbsFacilityBackgroundHeight;
			this.FbsFacilityEventWidth= source.FbsFacilityEventWidth;

			// Floor formats follow the same create-if-missing then copy sequence as the directory
			// block.
			if (this.FbsFloorTitle == null)
			{
				this.FbsFloorTitle = new HtmlFormat();
			}
			this.FbsFloorTitle.CopyFrom(source.FbsFloorTitle);
			if (this.FbsFloorEvent == null)
			{
				this.FbsFloorEvent = new HtmlFormat();
			}
			this.FbsFloorEvent.CopyFrom(source.FbsFloorEvent);
			if (this.FbsFloorFacility == null)
			{
				this.FbsFloorFacility = new HtmlFormat();
			}
			this.FbsFloorFacility.CopyFrom(source.FbsFloorFacility);
			if (this.FbsFloorTime == null)
			{
				this.FbsFloorTime = new HtmlFormat();
			}
			this.FbsFloorTime.CopyFrom(source.FbsFloorTime);
			if (this.FbsFloorPageNo == null)
			{
				this.FbsFloorPageNo = new HtmlFormat();
			}
			this.FbsFloorPageNo.CopyFrom(source.FbsFloorPageNo);
			this.FbsFloorBackgroundWidth = source.FbsFloorBackgroundWidth;
			this.FbsFloorBackgroundHeight = source.FbsFloorBackgroundHeight;
			this.FbsFloorEventWidth = source.FbsFloorEventWidth;
			this.FbsFloorPageSize = source.FbsFloorPageSize;
			this.FbsFloorActiveBackColor = source.FbsFloorActiveBackColor;
		}

		/// <summary>
		/// Default text formats for the directory screen. BackColor is eight-digit #RRGGBBAA with a
		/// zero last pair, which CSS reads as fully transparent, and FontFace is a CSS font-family
		/// list with a sans-serif fallback.
		/// </summary>
		public HtmlFormat FbsDirectoryTitle { get; set; } = new HtmlFormat() { ForeColor = "#ffffff", BackColor = "#00000000", FontSize = "45px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
		public HtmlFormat FbsDirectoryEvent { get; set; } = new HtmlFormat() { ForeColor = "#ffffff", BackColor = "#00000000", FontSize = "45px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
		public HtmlFormat FbsDirectoryFacility { get; set; } = new HtmlFormat() { ForeColor = "#00907c", BackColor = "#00000000", FontSize = "40px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
		public HtmlFormat FbsDirectoryTime { get; set; } = new HtmlFormat() { ForeColor = "#00907c", BackColor = "#00000000", FontSize = "40px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
		public HtmlFormat FbsDirectoryPageNo { get; set; } = new HtmlFormat() { ForeColor = "#ffffff", BackColor = "#00000000", FontSize = "32px", FontFace = "\"EB Garamond\", sans-serif" };
		/// <summary>
		/// Active background channels plus alpha; alpha starts at 255, so the default reads
		/// "#000000FF".
		/// </summary>
		public int FbsDirectoryActiveBackRed { get; set; }
		public int FbsDirectoryActiveBackGreen { get; set; }
		public int FbsDirectoryActiveBackBlue { get; set; }
		public int FbsDirectoryActiveBackAlpha { get; set; } = 255;
		/// <summary>
		/// Eight-digit RRGGBBAA form. Red, green and blue parse like the other colour setters, but
		/// alpha is always written: a valid fourth pair sets it, and a shorter string or bad pair
		/// sets it to 0xff. So "#10203080" gives alpha 128, while "#102030" gives 255.
		/// </summary>
		[NotMapped]
		[DisplayName("Active Background Color")]
		public string FbsDirectoryActiveBackColor
		{
			// Alpha is formatted last, matching the order in which the setter reads it.
			get { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", FbsDirectoryActiveBackRed, FbsDirectoryActiveBackGreen, FbsDirectoryActiveBackBlue, FbsDirectoryActiveBackAlpha); }
			set
			{
				if (value.StartsWith("#"))
				{
					value = value.Substring(1);
				}
				int n;
				if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FbsDirectoryActiveBackRed = n;
				}
				if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FbsDirectoryActiveBackGreen = n;
				}
				if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FbsDirectoryActiveBackBlue = n;
				}
				if (value.Length >= 8 && int.TryParse(value.Substring(6, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FbsDirectoryActiveBackAlpha = n;
				}
				else
				{
					// Assigning a six-digit colour therefore makes the colour fully opaque rather
					// than keeping an earlier alpha.
					FbsDirectoryActiveBackAlpha = 0xff;
				}
			}
		}
		/// <summary>
		/// Six-digit view of the same channels. Its setter leaves FbsDirectoryActiveBackAlpha
		/// unchanged, unlike FbsDirectoryActiveBackColor, so a value assigned here keeps the
		/// current transparency.
		/// </summary>
		[NotMapped]
		public string FbsDirectoryActiveBackColorNoAlpha
		{
			get { return string.Format("#{0:X2}{1:X2}{2:X2}", FbsDirectoryActiveBackRed, FbsDirectoryActiveBackGreen, FbsDirectoryActiveBackBlue); }
			set
			{
				if (value.StartsWith("#"))
				{
					value = value.Substring(1);
				}
				int n;
				if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FbsDirectoryActiveBackRed = n;
				}
				if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FbsDirectoryActiveBackGreen = n;
				}
				if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FbsDirectoryActiveBackBlue = n;
				}
			}
		}
		/// <summary>
		/// Directory layout numbers are plain ints without NotMapped, stored as they are and copied
		/// by CopyFrom; defaults are 1547 by 856 with an event width of 1201.
		/// </summary>
		[Display(Name = "Directory Background Width")]
		public int FbsDirectoryBackgroundWidth { get; set; } = 1547;
		[Display(Name = "Directory Background Height")]
		public int FbsDirectoryBackgroundHeight { get; set; } = 856;
		[Display(Name = "Directory Event Width")]
		public int FbsDirectoryEventWidth { get; set; } = 1201;
		/// <summary>
		/// Defaults to 4; CopyFrom carries it over with the other layout values.
		/// </summary>
		[Display(Name = "Directory Page Size")]
		public int FbsDirectoryPageSize { get; set; } = 4;

		/// <summary>
		/// Facility screen formats; event text defaults to 65px and names and times to 55px, larger
		/// than on the directory screen.
		/// </summary>
		public HtmlFormat FbsFacilityTitle { get; set; } = new HtmlFormat() { ForeColor = "#ffffff", BackColor = "#00000000", FontSize = "45px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
		public HtmlFormat FbsFacilityEvent { get; set; } = new HtmlFormat() { ForeColor = "#ffffff", BackColor = "#00000000", FontSize = "65px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
		public HtmlFormat FbsFacilityName { get; set; } = new HtmlFormat() { ForeColor = "#00907c", BackColor = "#00000000", FontSize = "55px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
		public HtmlFormat FbsFacilityTime { get; set; } = new HtmlFormat() { ForeColor = "#00907c", BackColor = "#00000000", FontSize = "55px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
		/// <summary>
		/// The facility screen has width, height and event width but no page size or active colour.
		/// </summary>
		[Display(Name = "Facility Background Width")]
		public int FbsFacilityBackgroundWidth { get; set; } = 1400;
		[Display(Name = "Facility Background Height")]
		public int FbsFacilityBackgroundHeight { get; set; } = 770;
		[Display(Name = "Facility Event Width")]
		public int FbsFacilityEventWidth { get; set; } = 1201;

		/// <summary>
		/// Floor formats start with the same values as the directory ones but are separate objects,
		/// so changing one screen's format leaves the other as it was.
		/// </summary>
		public HtmlFormat FbsFloorTitle { get; set; } = new HtmlFormat() { ForeColor = "#ffffff", BackColor = "#00000000", FontSize = "45px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
		public HtmlFormat FbsFloorEvent { get; set; } = new HtmlFormat() { ForeColor = "#ffffff", BackColor = "#00000000", FontSize = "45px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
		public HtmlFormat FbsFloorFacility { get; set; } = new HtmlFormat() { ForeColor = "#00907c", BackColor = "#00000000", FontSize = "40px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
		public HtmlFormat FbsFloorTime { get; set; } = new HtmlFormat() { ForeColor = "#00907c", BackColor = "#00000000", FontSize = "40px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
		public HtmlFormat FbsFloorPageNo { get; set; } = new HtmlFormat() { ForeColor = "#ffffff", BackColor = "#00000000", FontSize = "32px", FontFace = "\"EB Garamond\", sans-serif" };
		/// <summary>
		/// Floor active background channels; alpha starts at 255, as on the directory screen.
		/// </summary>
		public int FbsFloorActiveBackRed { get; set; }
		public int FbsFloorActiveBackGreen { get; set; }
		public int FbsFloorActiveBackBlue { get; set; }
		public int FbsFloorActiveBackAlpha { get; set; } = 255;
		/// <summary>
		/// Same RRGGBBAA handling as FbsDirectoryActiveBackColor: a string shorter than eight
		/// digits resets alpha to 0xff.
		/// </summary>
		[NotMapped]
		[DisplayName("Active Background Color")]
		public string FbsFloorActiveBackColor
		{
			get { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", FbsFloorActiveBackRed, FbsFloorActiveBackGreen, FbsFloorActiveBackBlue, FbsFloorActiveBackAlpha); }
			set
			{
				if (value.StartsWith("#"))
				{
					value = value.Substring(1);
				}
				int n;
				if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FbsFloorActiveBackRed = n;
				}
				if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FbsFloorActiveBackGreen = n;
				}
				if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FbsFloorActiveBackBlue = n;
				}
				if (value.Length >= 8 && int.TryParse(value.Substring(6, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FbsFloorActiveBackAlpha = n;
				} else
				{
					FbsFloorActiveBackAlpha = 0xff;
				}
			}
		}
		/// <summary>
		/// Six-digit view of the floor active colour; its setter never touches alpha.
		/// </summary>
		[NotMapped]
		public string FbsFloorActiveBackColorNoAlpha
		{
			get { return string.Format("#{0:X2}{1:X2}{2:X2}", FbsFloorActiveBackRed, FbsFloorActiveBackGreen, FbsFloorActiveBackBlue); }
			set
			{
				if (value.StartsWith("#"))
				{
					value = value.Substring(1);
				}
				int n;
				if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FbsFloorActiveBackRed = n;
				}
				if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FbsFloorActiveBackGreen = n;
				}
				if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out n))
				{
					FbsFloorActiveBackBlue = n;
				}
			}
		}
		/// <summary>
		/// Floor layout defaults equal the directory's: 1547 by 856, event width 1201, page size 4.
		/// </summary>
		[Display(Name = "Floor Background Width")]
		public int FbsFloorBackgroundWidth { get; set; } = 1547;
		[Display(Name = "Floor Background Height")]
		public int FbsFloorBackgroundHeight { get; set; } = 856;
		[Display(Name = "Floor Event Width")]
		public int FbsFloorEventWidth { get; set; } = 1201;
		[Display(Name = "Floor Page Size")]
		public int FbsFloorPageSize { get; set; } = 4;

		/// <summary>
		/// Uploaded background file name under FBS_UPLOAD_PATH; null or empty selects the bundled
		/// video.
		/// </summary>
		public string FbsBackgroundFile { get; set; }
		public string FbsBackgroundHash { get; set; }
		/// <summary>
		/// With no upload this yields "~/images/fbs/Luxury_BG.mp4"; with "bg.mp4" it yields
		/// "~/uploads/bg.mp4".
		/// </summary>
		[NotMapped]
		public string FbsRelativeBackgroundUrl { get { return "~/" + this.FbsBackgroundUrl; } }
		[NotMapped]
		public string FbsBackgroundUrl
		{
			get
			{
				if (!String.IsNullOrEmpty(FbsBackgroundFile))
				{
					return FBS_UPLOAD_PATH + FbsBackgroundFile;
				}
				else
				{
					return "images/fbs/Luxury_BG.mp4";
				}
			}
		}

		/// <summary>
		/// Uploaded border file name, resolved the same way as the background.
		/// </summary>
		public string FbsBorderFile { get; set; }
		public string FbsBorderHash { get; set; }
		/// <summary>
		/// Root-relative form of FbsBorderUrl; an unset border gives "~/images/fbs/Border.png".
		/// </summary>
		[NotMapped]
		public string FbsRelativeBorderUrl { get { return "~/" + this.FbsBorderUrl; } }
		[NotMapped]
		public string FbsBorderUrl
		{
			get
			{
				if (!String.IsNullOrEmpty(FbsBorderFile))
				{
					return FBS_UPLOAD_PATH + FbsBorderFile;
				}
				else
				{
					return "images/fbs/Border.png";
				}
			}
		}
	}
}
