/*
 * Holds one display theme as flat settings and turns them into strings for rendering. Each of six
 * areas (App, Section, Title, Main, Selected, Footer) keeps a background and a foreground colour
 * as separate int channels, plus a font face, a size name and bold, italic and underline flags.
 * Unmapped string properties join the channels into "#RRGGBB" text and parse such text back, turn
 * size names into point sizes, and fold the flags into style and decoration strings. The Fbs
 * settings for directory, facility and floor layouts add nested HtmlFormat objects, pixel
 * dimensions, page sizes and two active background colours that carry an alpha channel. CopyFrom
 * moves one theme into another through these same string properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Security.Cryptography;
using System.IO;

namespace JalvoZo.Models
{
    /// <summary>
    /// Only the plain int, bool and string properties are stored; every derived string property
    /// carries [NotMapped], which keeps it out of the Entity Framework mapping, so the channels and
    /// flags are the real state and the strings are computed from them on each read.
    /// </summary>
    public class ThemeData
    {
        /// <summary>
        /// Folder prefix for IconUrl; with IconFile "logo.png" the URL becomes "uploads/logo.png".
        /// </summary>
        public const string ICON_PATH = "uploads/";
        /// <summary>
        /// Folder prefix for the Fbs background and border files; it holds the same text as
        /// ICON_PATH, so icons and Fbs uploads resolve into one folder.
        /// </summary>
        public const string FBS_UPLOAD_PATH = "uploads/";

        /// <summary>
        /// Turns a size name into a point-size string for the *SizeHtml properties; ten fixed names
        /// have fixed sizes and any other text is passed through with "pt" appended.
        /// </summary>
        private string NameSizeToPoint(string name)
        {
            // The switch compares names exactly and is case-sensitive, so "small" misses "Small"
            // and falls through to the default branch, giving "smallpt".
            switch(name)
            {
                // "Default" and "Body" both give 14pt, so the App area (default "Default") and the
                // Section, Main and Selected areas (default "Body") start at the same size.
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
                // A numeric size entered as text passes through unchanged, e.g. "18" gives "18pt";
                // a null name also reaches this branch and gives just "pt", because concatenating
                // null with a string yields the other operand.
                default:
                    return name + "pt";
            }
        }

        /// <summary>
        /// These defaults make AppForeColor read "#81599F" (0x81 = 129, 0x59 = 89, 0x9f = 159).
        /// </summary>
        public int AppForeRed { get; set; } = 0x81;
        public int AppForeGreen { get; set; } = 0x59;
        public int AppForeBlue { get; set; } = 0x9f;
        /// <summary>
        /// With no initialisers all three channels start at 0, so AppBackColor reads "#000000"
        /// until set.
        /// </summary>
        public int AppBackRed { get; set; }
        public int AppBackGreen { get; set; }
        public int AppBackBlue { get; set; }
        /// <summary>
        /// String view of the App background channels; reading formats them, writing parses hex
        /// pairs back into them, and only the three ints are stored.
        /// </summary>
        [System.ComponentModel.DisplayName("Application Background Color")]
        [NotMapped]
        public string AppBackColor
        {
            get
            {
                // X2 writes each channel as two uppercase hex digits, so channels 26, 43 and 60
                // give "#1A2B3C".
                return String.Format("#{0:X2}{1:X2}{2:X2}", AppBackRed, AppBackGreen, AppBackBlue);
            }
            // The value must not be null, since StartsWith is called on it first; each channel
            // changes only when its hex pair is present and parses, so a short or partly bad value
            // updates some channels and leaves the others as they were.
            set
            {
                // The leading '#' is optional; "1a2b3c" and "#1a2b3c" set the same channels, and
                // "#" alone becomes empty and changes nothing.
                if (value.StartsWith("#"))
                    value = value.Substring(1);
                // HexNumber accepts either letter case, so "1a" and "1A" both give 26; two hex
                // digits can only yield 0 to 255, so a parsed channel never leaves that range.
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r))
                    AppBackRed = r;
                // Green needs at least four characters, so "abc" sets only red to 0xAB (171) and
                // its trailing "c" is ignored.
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g))
                    AppBackGreen = g;
                // Characters past the sixth are ignored here, so "#11223344" sets red, green and
                // blue to 0x11, 0x22 and 0x33 and drops "44".
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    AppBackBlue = b;
            }
        }
        /// <summary>
        /// Same format and parsing rules as AppBackColor, applied to the App foreground channels.
        /// </summary>
        [System.ComponentModel.DisplayName("Application Foreground Color")]
        [NotMapped]
        public string AppForeColor
        {
            get
            {
                return String.Format("#{0:X2}{1:X2}{2:X2}", AppForeRed, AppForeGreen, AppForeBlue);
            }
            set
            {
                if (value.StartsWith("#"))
                    value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r))
                    AppForeRed = r;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g))
                    AppForeGreen = g;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    AppForeBlue = b;
            }
        }
        /// <summary>
        /// Font face for the App area; defaults to "Tahoma" and is stored as given.
        /// </summary>
        [System.ComponentModel.DisplayName("Application Font Face")]
        public string AppFont { get; set; } = "Tahoma";
        /// <summary>
        /// Size name rather than a size; AppSizeHtml turns it into points, so the default "Default"
        /// renders as 14pt.
        /// </summary>
        [System.ComponentModel.DisplayName("Application Font Size")]
        public string AppSize { get; set; } = "Default";
        /// <summary>
        /// Read-only point size from NameSizeToPoint; changing it means changing AppSize.
        /// </summary>
        [NotMapped]
        public string AppSizeHtml
        {
            get
            {
                return NameSizeToPoint(AppSize);
            }
        }
        /// <summary>
        /// Bold and Italic feed AppStyles, while Underline feeds AppDecoration instead.
        /// </summary>
        [System.ComponentModel.DisplayName("Bold")]
        public bool AppBold { get; set; }
        [System.ComponentModel.DisplayName("Italic")]
        public bool AppItalic { get; set; }
        [System.ComponentModel.DisplayName("Underline")]
        public bool AppUnderline { get; set; }
        /// <summary>
        /// Comma-joined list of the active weight and slant flags.
        /// </summary>
        [NotMapped]
        public string AppStyles
        {
            get
            {
                // Each active flag adds its word plus a comma and the trailing comma is trimmed:
                // bold and italic give "Bold,Italic", bold alone gives "Bold", neither gives "".
                return ((AppBold ? "Bold," : "") + (AppItalic ? "Italic," : "")).TrimEnd(',');
            }
        }
        /// <summary>
        /// "Underline" when the flag is set, otherwise an empty string rather than null.
        /// </summary>
        [NotMapped]
        public string AppDecoration
        {
            get
            {
                if (AppUnderline)
                    return "Underline";
                return "";
            }
        }
        /// <summary>
        /// All channels start at 255, so SectionBackColor reads "#FFFFFF" by default.
        /// </summary>
        public int SectionBackRed { get; set; } = 255;
        public int SectionBackGreen { get; set; } = 255;
        public int SectionBackBlue { get; set; } = 255;
        /// <summary>
        /// Same hex rules as AppBackColor, over the Section background channels.
        /// </summary>
        [System.ComponentModel.DisplayName("Section Background Color")]
        [NotMapped]
        public string SectionBackColor
        {
            get
            {
                return String.Format("#{0:X2}{1:X2}{2:X2}", SectionBackRed, SectionBackGreen, SectionBackBlue);
            }
            set
            {
                if (value.StartsWith("#"))
                    value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r))
                    SectionBackRed = r;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g))
                    SectionBackGreen = g;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    SectionBackBlue = b;
            }
        }
        /// <summary>
        /// These default to 0, so SectionForeColor reads "#000000" until set.
        /// </summary>
        public int SectionForeRed { get; set; }
        public int SectionForeGreen { get; set; }
        public int SectionForeBlue { get; set; }
        /// <summary>
        /// Parses and formats the Section foreground channels exactly as the other six-digit colour
        /// properties do.
        /// </summary>
        [System.ComponentModel.DisplayName("Section Foreground Color")]
        [NotMapped]
        public string SectionForeColor
        {
            get
            {
                return String.Format("#{0:X2}{1:X2}{2:X2}", SectionForeRed, SectionForeGreen, SectionForeBlue);
            }
            set
            {
                if (value.StartsWith("#"))
                    value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r))
                    SectionForeRed = r;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g))
                    SectionForeGreen = g;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    SectionForeBlue = b;
            }
        }
        [System.ComponentModel.DisplayName("Section Font Face")]
        public string SectionFont { get; set; } = "Tahoma";
        /// <summary>
        /// Defaults to "Body", which SectionSizeHtml maps to 14pt.
        /// </summary>
        [System.ComponentModel.DisplayName("Section Font Face")]
        public string SectionSize { get; set; } = "Body";
        /// <summary>
        /// Point size derived from SectionSize on each read.
        /// </summary>
        [NotMapped]
        public string SectionSizeHtml
        {
            get
            {
                return NameSizeToPoint(SectionSize);
            }
        }
        [System.ComponentModel.DisplayName("Bold")]
        public bool SectionBold { get; set; }
        [System.ComponentModel.DisplayName("Italic")]
        public bool SectionItalic { get; set; }
        [System.ComponentModel.DisplayName("Underline")]
        public bool SectionUnderline { get; set; }
        /// <summary>
        /// Same join as AppStyles, e.g. italic alone gives "Italic".
        /// </summary>
        [NotMapped]
        public string SectionStyles
        {
            get
            {
                return ((SectionBold ? "Bold," : "") + (SectionItalic ? "Italic," : "")).TrimEnd(',');
            }
        }
        /// <summary>
        /// "Underline" or an empty string, from SectionUnderline.
        /// </summary>
        [NotMapped]
        public string SectionDecoration
        {
            get
            {
                if (SectionUnderline)
                    return "Underline";
                return "";
            }
        }
        /// <summary>
        /// Defaults give TitleBackColor "#9BCCFD".
        /// </summary>
        public int TitleBackRed { get; set; } = 0x9b;
        public int TitleBackGreen { get; set; } = 0xcc;
        public int TitleBackBlue { get; set; } = 0xfd;
        [System.ComponentModel.DisplayName("Title Background Color")]
        [NotMapped]
        public string TitleBackColor
        {
            get
            {
                return String.Format("#{0:X2}{1:X2}{2:X2}", TitleBackRed, TitleBackGreen, TitleBackBlue);
            }
            set
            {
                if (value.StartsWith("#"))
                    value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r))
                    TitleBackRed = r;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g))
                    TitleBackGreen = g;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    TitleBackBlue = b;
            }
        }
        /// <summary>
        /// Red has no initialiser and stays 0, so with green 0x74 and blue 0xdd the colour reads
        /// "#0074DD".
        /// </summary>
        public int TitleForeRed { get; set; }
        public int TitleForeGreen { get; set; } = 0x74;
        public int TitleForeBlue { get; set; } = 0xdd;
        /// <summary>
        /// Six-digit hex view of the Title foreground channels, parsed like AppBackColor.
        /// </summary>
        [System.ComponentModel.DisplayName("Title Foreground Color")]
        [NotMapped]
        public string TitleForeColor
        {
            get
            {
                return String.Format("#{0:X2}{1:X2}{2:X2}", TitleForeRed, TitleForeGreen, TitleForeBlue);
            }
            set
            {
                if (value.StartsWith("#"))
                    value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r))
                    TitleForeRed = r;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g))
                    TitleForeGreen = g;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    TitleForeBlue = b;
            }
        }
        [System.ComponentModel.DisplayName("Title Font Face")]
        public string TitleFont { get; set; } = "Tahoma";
        /// <summary>
        /// "Title" is both the area and a size name; NameSizeToPoint maps it to 24pt.
        /// </summary>
        [System.ComponentModel.DisplayName("Title Font Size")]
        public string TitleSize { get; set; } = "Title";
        /// <summary>
        /// Point size derived from TitleSize on each read.
        /// </summary>
        [NotMapped]
        public string TitleSizeHtml
        {
            get
            {
                return NameSizeToPoint(TitleSize);
            }
        }
        [System.ComponentModel.DisplayName("Bold")]
        public bool TitleBold { get; set; }
        [System.ComponentModel.DisplayName("Italic")]
        public bool TitleItalic { get; set; }
        [System.ComponentModel.DisplayName("Underline")]
        public bool TitleUnderline { get; set; }
        /// <summary>
        /// Bold and italic only, joined with a comma; underline goes through TitleDecoration.
        /// </summary>
        [NotMapped]
        public string TitleStyles
        {
            get
            {
                return ((TitleBold ? "Bold," : "") + (TitleItalic ? "Italic," : "")).TrimEnd(',');
            }
        }
        /// <summary>
        /// "Underline" or an empty string, from TitleUnderline.
        /// </summary>
        [NotMapped]
        public string TitleDecoration
        {
            get
            {
                if (TitleUnderline)
                    return "Underline";
                return "";
            }
        }
        /// <summary>
        /// Three equal channels of 0xe0 (224) give "#E0E0E0".
        /// </summary>
        public int MainBackRed { get; set; } = 0xe0;
        public int MainBackGreen { get; set; } = 0xe0;
        public int MainBackBlue { get; set; } = 0xe0;
        [System.ComponentModel.DisplayName("Main Background Color")]
        [NotMapped]
        public string MainBackColor
        {
            get
            {
                return String.Format("#{0:X2}{1:X2}{2:X2}", MainBackRed, MainBackGreen, MainBackBlue);
            }
            set
            {
                if (value.StartsWith("#"))
                    value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r))
                    MainBackRed = r;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g))
                    MainBackGreen = g;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    MainBackBlue = b;
            }
        }
        /// <summary>
        /// Same defaults as the Title foreground, so MainForeColor also starts as "#0074DD".
        /// </summary>
        public int MainForeRed { get; set; }
        public int MainForeGreen { get; set; } = 0x74;
        public int MainForeBlue { get; set; } = 0xdd;
        /// <summary>
        /// Six-digit hex view of the Main foreground channels.
        /// </summary>
        [System.ComponentModel.DisplayName("Main Foreground Color")]
        [NotMapped]
        public string MainForeColor
        {
            get
            {
                return String.Format("#{0:X2}{1:X2}{2:X2}", MainForeRed, MainForeGreen, MainForeBlue);
            }
            set
            {
                if (value.StartsWith("#"))
                    value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r))
                    MainForeRed = r;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g))
                    MainForeGreen = g;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    MainForeBlue = b;
            }
        }
        [System.ComponentModel.DisplayName("Main Font Face")]
        public string MainFont { get; set; } = "Tahoma";
        /// <summary>
        /// Defaults to "Body", so MainSizeHtml reads 14pt.
        /// </summary>
        [System.ComponentModel.DisplayName("Main Font Face")]
        public string MainSize { get; set; } = "Body";
        [NotMapped]
        public string MainSizeHtml
        {
            get
            {
                return NameSizeToPoint(MainSize);
            }
        }
        [System.ComponentModel.DisplayName("Bold")]
        public bool MainBold { get; set; }
        [System.ComponentModel.DisplayName("Italic")]
        public bool MainItalic { get; set; }
        [System.ComponentModel.DisplayName("Underline")]
        public bool MainUnderline { get; set; }
        /// <summary>
        /// Same comma join as the other *Styles properties, over the Main flags.
        /// </summary>
        [NotMapped]
        public string MainStyles
        {
            get
            {
                return ((MainBold ? "Bold," : "") + (MainItalic ? "Italic," : "")).TrimEnd(',');
            }
        }
        /// <summary>
        /// "Underline" or an empty string, from MainUnderline.
        /// </summary>
        [NotMapped]
        public string MainDecoration
        {
            get
            {
                if (MainUnderline)
                    return "Underline";
                return "";
            }
        }
        /// <summary>
        /// Defaults give SelectedBackColor "#36D6E7".
        /// </summary>
        public int SelectedBackRed { get; set; } = 0x36;
        public int SelectedBackGreen { get; set; } = 0xd6;
        public int SelectedBackBlue { get; set; } = 0xe7;
        [System.ComponentModel.DisplayName("Selected Background Color")]
        [NotMapped]
        public string SelectedBackColor
        {
            get
            {
                return String.Format("#{0:X2}{1:X2}{2:X2}", SelectedBackRed, SelectedBackGreen, SelectedBackBlue);
            }
            set
            {
                if (value.StartsWith("#"))
                    value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r))
                    SelectedBackRed = r;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g))
                    SelectedBackGreen = g;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    SelectedBackBlue = b;
            }
        }
        /// <summary>
        /// All zero, so SelectedForeColor starts as "#000000".
        /// </summary>
        public int SelectedForeRed { get; set; }
        public int SelectedForeGreen { get; set; }
        public int SelectedForeBlue { get; set; }
        [System.ComponentModel.DisplayName("Selected Foreground Color")]
        [NotMapped]
        public string SelectedForeColor
        {
            get
            {
                return String.Format("#{0:X2}{1:X2}{2:X2}", SelectedForeRed, SelectedForeGreen, SelectedForeBlue);
            }
            set
            {
                if (value.StartsWith("#"))
                    value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r))
                    SelectedForeRed = r;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g))
                    SelectedForeGreen = g;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    SelectedForeBlue = b;
            }
        }
        [System.ComponentModel.DisplayName("Selected Font Face")]
        public string SelectedFont { get; set; } = "Tahoma";
        /// <summary>
        /// Defaults to "Body" and so to 14pt.
        /// </summary>
        [System.ComponentModel.DisplayName("Selected Font Size")]
        public string SelectedSize { get; set; } = "Body";
        [NotMapped]
        public string SelectedSizeHtml
        {
            get
            {
                return NameSizeToPoint(SelectedSize);
            }
        }
        [System.ComponentModel.DisplayName("Bold")]
        public bool SelectedBold { get; set; }
        [System.ComponentModel.DisplayName("Italic")]
        public bool SelectedItalic { get; set; }
        [System.ComponentModel.DisplayName("Underline")]
        public bool SelectedUnderline { get; set; }
        /// <summary>
        /// Comma-joined bold and italic words for the Selected area.
        /// </summary>
        [NotMapped]
        public string SelectedStyles
        {
            get
            {
                return ((SelectedBold ? "Bold," : "") + (SelectedItalic ? "Italic," : "")).TrimEnd(',');
            }
        }
        /// <summary>
        /// "Underline" or an empty string, from SelectedUnderline.
        /// </summary>
        [NotMapped]
        public string SelectedDecoration
        {
            get
            {
                if (SelectedUnderline)
                    return "Underline";
                return "";
            }
        }
        /// <summary>
        /// Defaults give FooterBackColor "#9B74FD".
        /// </summary>
        public int FooterBackRed { get; set; } = 0x9b;
        public int FooterBackGreen { get; set; } = 0x74;
        public int FooterBackBlue { get; set; } = 0xfd;
        [System.ComponentModel.DisplayName("Footer Background Color")]
        [NotMapped]
        public string FooterBackColor
        {
            get
            {
                return String.Format("#{0:X2}{1:X2}{2:X2}", FooterBackRed, FooterBackGreen, FooterBackBlue);
            }
            set
            {
                if (value.StartsWith("#"))
                    value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r))
                    FooterBackRed = r;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g))
                    FooterBackGreen = g;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    FooterBackBlue = b;
            }
        }
        /// <summary>
        /// Red stays 0, so FooterForeColor starts as "#0074DD".
        /// </summary>
        public int FooterForeRed { get; set; }
        public int FooterForeGreen { get; set; } = 0x74;
        public int FooterForeBlue { get; set; } = 0xdd;
        [System.ComponentModel.DisplayName("Footer Foreground Color")]
        [NotMapped]
        public string FooterForeColor
        {
            get
            {
                return String.Format("#{0:X2}{1:X2}{2:X2}", FooterForeRed, FooterForeGreen, FooterForeBlue);
            }
            set
            {
                if (value.StartsWith("#"))
                    value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r))
                    FooterForeRed = r;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g))
                    FooterForeGreen = g;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    FooterForeBlue = b;
            }
        }
        [System.ComponentModel.DisplayName("Footer Font Face")]
        public string FooterFont { get; set; } = "Tahoma";
        /// <summary>
        /// "Subtitle" maps to 20pt through FooterSizeHtml.
        /// </summary>
        [System.ComponentModel.DisplayName("Footer Font Size")]
        public string FooterSize { get; set; } = "Subtitle";
        [NotMapped]
        public string FooterSizeHtml
        {
            get
            {
                return NameSizeToPoint(FooterSize);
            }
        }
        [System.ComponentModel.DisplayName("Bold")]
        public bool FooterBold { get; set; }
        [System.ComponentModel.DisplayName("Italic")]
        public bool FooterItalic { get; set; }
        [System.ComponentModel.DisplayName("Underline")]
        public bool FooterUnderline { get; set; }
        /// <summary>
        /// Comma-joined bold and italic words for the Footer area.
        /// </summary>
        [NotMapped]
        public string FooterStyles
        {
            get
            {
                return ((FooterBold ? "Bold," : "") + (FooterItalic ? "Italic," : "")).TrimEnd(',');
            }
        }
        /// <summary>
        /// "Underline" or an empty string, from FooterUnderline.
        /// </summary>
        [NotMapped]
        public string FooterDecoration
        {
            get
            {
                if (FooterUnderline)
                    return "Underline";
                return "";
            }
        }
        /// <summary>
        /// Stored file name of the uploaded icon; null or empty selects the bundled logo in
        /// IconUrl.
        /// </summary>
        public string IconFile { get; set; }
        public string IconHash { get; set; }
        /// <summary>
        /// Adds the "~/" root marker to IconUrl, e.g. "~/uploads/logo.png", or
        /// "~/images/app_logo.png" with no icon set.
        /// </summary>
        [NotMapped]
        public string RelativeIconUrl
        {
            get
            {
                return "~/" + IconUrl;
            }
        }
        /// <summary>
        /// Path relative to the site root, built from ICON_PATH and IconFile.
        /// </summary>
        [NotMapped]
        public string IconUrl
        {
            get
            {
                // An empty string counts the same as null, so clearing IconFile to "" falls back
                // to the bundled logo.
                if (!String.IsNullOrEmpty(IconFile))
                    return ICON_PATH + IconFile;
                else
                    return "images/app_logo.png";
            }
        }
        /// <summary>
        /// This copies every theme setting from source into this instance. Colours go through their
        /// hex string properties, so only RGB reaches these fields; the Fbs active background
        /// colours carry their alphas. The icon and upload file fields are not copied here. A null
        /// source throws at its first access.
        /// </summary>
        public void CopyFrom(ThemeData source)
        {
            // Each colour goes out through its getter as "#RRGGBB" and back through this
            // instance's setter, which parses all three pairs, so channels in 0 to 255 arrive
            // unchanged.
            AppBackColor = source.AppBackColor;
            AppForeColor = source.AppForeColor;
            SectionBackColor = source.SectionBackColor;
            SectionForeColor = source.SectionForeColor;
            TitleBackColor = source.TitleBackColor;
            TitleForeColor = source.TitleForeColor;
            MainBackColor = source.MainBackColor;
            MainForeColor = source.MainForeColor;
            SelectedBackColor = source.SelectedBackColor;
            SelectedForeColor = source.SelectedForeColor;
            FooterBackColor = source.FooterBackColor;
            FooterForeColor = source.FooterForeColor;
            // Font faces, size names and flags are plain assignments; the size names copy as text
            // and are turned into points only when a *SizeHtml property is read.
            AppFont = source.AppFont;
            AppSize = source.AppSize;
            AppBold = source.AppBold;
            AppItalic = source.AppItalic;
            AppUnderline = source.AppUnderline;
            SectionFont = source.SectionFont;
            SectionSize = source.SectionSize;
            SectionBold = source.SectionBold;
            SectionItalic = source.SectionItalic;
            SectionUnderline = source.SectionUnderline;
            TitleFont = source.TitleFont;
            TitleSize = source.TitleSize;
            TitleBold = source.TitleBold;
            TitleItalic = source.TitleItalic;
            TitleUnderline = source.TitleUnderline;
            MainFont = source.MainFont;
            MainSize = source.MainSize;
            MainBold = source.MainBold;
            MainItalic = source.MainItalic;
            MainUnderline = source.MainUnderline;
            SelectedFont = source.SelectedFont;
            SelectedSize = source.SelectedSize;
            SelectedBold = source.SelectedBold;
            SelectedItalic = source.SelectedItalic;
            SelectedUnderline = source.SelectedUnderline;
            FooterFont = source.FooterFont;
            FooterSize = source.FooterSize;
            FooterBold = source.FooterBold;
            FooterItalic = source.FooterItalic;
            FooterUnderline = source.FooterUnderline;
            // A null target format is replaced with a new HtmlFormat first, so the CopyFrom call
            // that follows always has an object to write into.
            if (FbsDirectoryTitle == null)
                FbsDirectoryTitle = new HtmlFormat();
            // Values are copied into this instance's existing HtmlFormat rather than sharing the
            // source's object, so later edits to the source format do not show up here.
            FbsDirectoryTitle.CopyFrom(source.FbsDirectoryTitle);
            if (FbsDirectoryEvent == null)
                FbsDirectoryEvent = new HtmlFormat();
            FbsDirectoryEvent.CopyFrom(source.FbsDirectoryEvent);
            if (FbsDirectoryFacility == null)
                FbsDirectoryFacility = new HtmlFormat();
            FbsDirectoryFacility.CopyFrom(source.FbsDirectoryFacility);
            if (FbsDirectoryTime == null)
                FbsDirectoryTime = new HtmlFormat();
            FbsDirectoryTime.CopyFrom(source.FbsDirectoryTime);
            if (FbsDirectoryPageNo == null)
                FbsDirectoryPageNo = new HtmlFormat();
            FbsDirectoryPageNo.CopyFrom(source.FbsDirectoryPageNo);
            // Directory dimensions and page size are ints and copy directly.
            FbsDirectoryBackgroundWidth = source.FbsDirectoryBackgroundWidth;
            FbsDirectoryBackgroundHeight = source.FbsDirectoryBackgroundHeight;
            FbsDirectoryEventWidth = source.FbsDirectoryEventWidth;
            FbsDirectoryPageSize = source.FbsDirectoryPageSize;
            // Copying through the eight-digit string moves red, green, blue and alpha in one
            // assignment.
            FbsDirectoryActiveBackColor = source.FbsDirectoryActiveBackColor;
            // The facility block copies four formats (title, event, name, time) and three
            // dimensions; this class has no facility page number, page size or active colour to
            // copy.
            if (FbsFacilityTitle == null)
                FbsFacilityTitle = new HtmlFormat();
            FbsFacilityTitle.CopyFrom(source.FbsFacilityTitle);
            if (FbsFacilityEvent == null)
                FbsFacilityEvent = new HtmlFormat();
            FbsFacilityEvent.CopyFrom(source.FbsFacilityEvent);
            if (FbsFacilityName == null)
                FbsFacilityName = new HtmlFormat();
            FbsFacilityName.CopyFrom(source.FbsFacilityName);
            if (FbsFacilityTime == null)
                FbsFacilityTime = new HtmlFormat();
            FbsFacilityTime.CopyFrom(source.FbsFacilityTime);
            FbsFacilityBackgroundWidth = source.FbsFacilityBackgroundWidth;
            FbsFacilityBackgroundHeight = source.FbsFacilityBackgroundHeight;
            FbsFacilityEventWidth = source.FbsFacilityEventWidth;
            // The floor block mirrors the directory block: five formats, then dimensions, page
            // size and active colour.
            if (FbsFloorTitle == null)
                FbsFloorTitle = new HtmlFormat();
            FbsFloorTitle.CopyFrom(source.FbsFloorTitle);
            if (FbsFloorEvent == null)
                FbsFloorEvent = new HtmlFormat();
            FbsFloorEvent.CopyFrom(source.FbsFloorEvent);
            if (FbsFloorFacility == null)
                FbsFloorFacility = new HtmlFormat();
            FbsFloorFacility.CopyFrom(source.FbsFloorFacility);
            if (FbsFloorTime == null)
                FbsFloorTime = new HtmlFormat();
            FbsFloorTime.CopyFrom(source.FbsFloorTime);
            if (FbsFloorPageNo == null)
                FbsFloorPageNo = new HtmlFormat();
            FbsFloorPageNo.CopyFrom(source.FbsFloorPageNo);
            FbsFloorBackgroundWidth = source.FbsFloorBackgroundWidth;
            FbsFloorBackgroundHeight = source.FbsFloorBackgroundHeight;
            FbsFloorEventWidth = source.FbsFloorEventWidth;
            FbsFloorPageSize = source.FbsFloorPageSize;
            // As with the directory colour, the eight-digit form carries the alpha across.
            FbsFloorActiveBackColor = source.FbsFloorActiveBackColor;
        }
        /// <summary>
        /// Channels start at 0 with alpha 255, so FbsDirectoryActiveBackColor first reads
        /// "#000000FF".
        /// </summary>
        public int FbsDirectoryActiveBackRed { get; set; }
        public int FbsDirectoryActiveBackGreen { get; set; }
        public int FbsDirectoryActiveBackBlue { get; set; }
        /// <summary>
        /// Eight-digit view that appends alpha after blue, as "#RRGGBBAA".
        /// </summary>
        [System.ComponentModel.DisplayName("Active Background Color")]
        [NotMapped]
        public string FbsDirectoryActiveBackColor
        {
            get
            {
                // Four X2 pairs, so channels 16, 32, 48 and 128 give "#10203080".
                return String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", FbsDirectoryActiveBackRed, FbsDirectoryActiveBackGreen, FbsDirectoryActiveBackBlue, FbsDirectoryActiveBackAlpha);
            }
            // RGB follows the six-digit rules; alpha is handled differently, because the final
            // branch always writes it.
            set
            {
                if (value.StartsWith("#"))
                    value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r))
                    FbsDirectoryActiveBackRed = r;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g))
                    FbsDirectoryActiveBackGreen = g;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    FbsDirectoryActiveBackBlue = b;
                // A missing or unparsable alpha pair resets alpha to 255: "#102030" leaves a
                // previous alpha of 128 at 255, and even an empty value resets alpha while leaving
                // RGB alone.
                if (value.Length >= 8 && int.TryParse(value.Substring(6, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var a))
                    FbsDirectoryActiveBackAlpha = a;
                else
                    FbsDirectoryActiveBackAlpha = 255;
            }
        }
        /// <summary>
        /// Six-digit view of the same channels for inputs that take no alpha.
        /// </summary>
        [NotMapped]
        public string FbsDirectoryActiveBackColorNoAlpha
        {
            get
            {
                return String.Format("#{0:X2}{1:X2}{2:X2}", FbsDirectoryActiveBackRed, FbsDirectoryActiveBackGreen, FbsDirectoryActiveBackBlue);
            }
            // Unlike the eight-digit setter, this one never touches FbsDirectoryActiveBackAlpha,
            // so setting "#102030" here keeps an alpha of 128 as it was.
            set
            {
                if (value.StartsWith("#"))
                    value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r))
                    FbsDirectoryActiveBackRed = r;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g))
                    FbsDirectoryActiveBackGreen = g;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    FbsDirectoryActiveBackBlue = b;
            }
        }

        /// <summary>
        /// Floor counterpart of the directory active colour; channels default to 0 and alpha to
        /// 255.
        /// </summary>
        public int FbsFloorActiveBackRed { get; set; }
        public int FbsFloorActiveBackGreen { get; set; }
        public int FbsFloorActiveBackBlue { get; set; }
        /// <summary>
        /// Eight-digit "#RRGGBBAA" form of the floor channels.
        /// </summary>
        [System.ComponentModel.DisplayName("Active Background Color")]
        [NotMapped]
        public string FbsFloorActiveBackColor
        {
            get
            {
                return String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", FbsFloorActiveBackRed, FbsFloorActiveBackGreen, FbsFloorActiveBackBlue, FbsFloorActiveBackAlpha);
            }
            set
            {
                if (value.StartsWith("#"))
                    value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r))
                    FbsFloorActiveBackRed = r;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g))
                    FbsFloorActiveBackGreen = g;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    FbsFloorActiveBackBlue = b;
                // Same alpha rule as the directory setter: fewer than eight characters or a bad
                // last pair resets FbsFloorActiveBackAlpha to 255.
                if (value.Length >= 8 && int.TryParse(value.Substring(6, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var a))
                    FbsFloorActiveBackAlpha = a;
                else
                    FbsFloorActiveBackAlpha = 255;
            }
        }
        /// <summary>
        /// Six-digit view of the floor channels; writing it leaves the floor alpha as it was.
        /// </summary>
        [NotMapped]
        public string FbsFloorActiveBackColorNoAlpha
        {
            get
            {
                return String.Format("#{0:X2}{1:X2}{2:X2}", FbsFloorActiveBackRed, FbsFloorActiveBackGreen, FbsFloorActiveBackBlue);
            }
            set
            {
                if (value.StartsWith("#"))
                    value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r))
                    FbsFloorActiveBackRed = r;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g))
                    FbsFloorActiveBackGreen = g;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    FbsFloorActiveBackBlue = b;
            }
        }

        /// <summary>
        /// Alpha channel of the directory active colour, read and written only through the
        /// eight-digit FbsDirectoryActiveBackColor.
        /// </summary>
        public int FbsDirectoryActiveBackAlpha { get; set; } = 255;
        /// <summary>
        /// The directory dimensions are plain ints with fixed defaults, and CopyFrom copies them
        /// directly.
        /// </summary>
        [Display(Name = "Directory Background Width")]
        public int FbsDirectoryBackgroundWidth { get; set; } = 1547;
        [Display(Name = "Directory Background Height")]
        public int FbsDirectoryBackgroundHeight { get; set; } = 856;
        [Display(Name = "Directory Event Width")]
        public int FbsDirectoryEventWidth { get; set; } = 1201;
        /// <summary>
        /// Page size defaults to 4 and, like the dimensions, is copied as a plain int.
        /// </summary>
        [Display(Name = "Directory Page Size")]
        public int FbsDirectoryPageSize { get; set; } = 4;
        /// <summary>
        /// Each HtmlFormat default is a separate instance per ThemeData, so editing one theme's
        /// format does not change another theme's.
        /// </summary>
        public HtmlFormat FbsDirectoryTitle { get; set; } = new HtmlFormat { ForeColor = "#ffffff", BackColor = "#00000000",
            FontSize = "45px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
        /// <summary>
        /// Same look as the directory title format; the two are separate objects and can be changed
        /// independently.
        /// </summary>
        public HtmlFormat FbsDirectoryEvent { get; set; } = new HtmlFormat { ForeColor = "#ffffff", BackColor = "#00000000",
            FontSize = "45px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
        /// <summary>
        /// Directory facility text uses the "#00907c" foreground at 40px.
        /// </summary>
        public HtmlFormat FbsDirectoryFacility { get; set; } = new HtmlFormat
        {
            ForeColor = "#00907c",
            BackColor = "#00000000",
            FontSize = "40px",
            FontFace = "\"EB Garamond\", sans-serif",
            FontBold = true
        };
        /// <summary>
        /// Directory time text shares the facility colour and size, as a separate object.
        /// </summary>
        public HtmlFormat FbsDirectoryTime { get; set; } = new HtmlFormat { ForeColor = "#00907c", BackColor = "#00000000",
                FontSize = "40px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
        /// <summary>
        /// Page-number format at 32px; FontBold is not set in this initialiser, unlike the other
        /// directory formats.
        /// </summary>
        public HtmlFormat FbsDirectoryPageNo { get; set; } = new HtmlFormat { ForeColor = "#ffffff", BackColor = "#00000000",
                FontSize = "32px", FontFace = "\"EB Garamond\", sans-serif" };
        /// <summary>
        /// Facility formats use larger font sizes than the directory ones: 45px title, 65px event,
        /// 55px time and name.
        /// </summary>
        public HtmlFormat FbsFacilityTitle { get; set; } = new HtmlFormat { ForeColor = "#ffffff", BackColor = "#00000000",
            FontSize = "45px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
        public HtmlFormat FbsFacilityEvent { get; set; } = new HtmlFormat { ForeColor = "#ffffff", BackColor = "#00000000",
            FontSize = "65px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
        public HtmlFormat FbsFacilityTime { get; set; } = new HtmlFormat { ForeColor = "#00907c", BackColor = "#00000000",
            FontSize = "55px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
        public HtmlFormat FbsFacilityName { get; set; } = new HtmlFormat
        {
            ForeColor = "#00907c",
            BackColor = "#00000000",
            FontSize = "55px",
            FontFace = "\"EB Garamond\", sans-serif",
            FontBold = true
        };

        /// <summary>
        /// Facility dimensions default to 1400 by 770, with the same event width as the directory.
        /// </summary>
        [Display(Name = "Facility Background Width")]
        public int FbsFacilityBackgroundWidth { get; set; } = 1400;
        [Display(Name = "Facility Background Height")]
        public int FbsFacilityBackgroundHeight { get; set; } = 770;
        [Display(Name = "Facility Event Width")]
        public int FbsFacilityEventWidth { get; set; } = 1201;

        /// <summary>
        /// Floor formats repeat the directory defaults value for value, as separate objects.
        /// </summary>
        public HtmlFormat FbsFloorTitle { get; set; } = new HtmlFormat { ForeColor = "#ffffff", BackColor = "#00000000",
            FontSize = "45px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
        public HtmlFormat FbsFloorEvent { get; set; } = new HtmlFormat { ForeColor = "#ffffff", BackColor = "#00000000",
            FontSize = "45px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
        public HtmlFormat FbsFloorFacility { get; set; } = new HtmlFormat
        {
            ForeColor = "#00907c",
            BackColor = "#00000000",
            FontSize = "40px",
            FontFace = "\"EB Garamond\", sans-serif",
            FontBold = true
        };
        public HtmlFormat FbsFloorTime { get; set; } = new HtmlFormat { ForeColor = "#00907c", BackColor = "#00000000",
                FontSize = "40px", FontFace = "\"EB Garamond\", sans-serif", FontBold = true };
        /// <summary>
        /// Floor page-number format at 32px, also without FontBold set.
        /// </summary>
        public HtmlFormat FbsFloorPageNo { get; set; } = new HtmlFormat { ForeColor = "#ffffff", BackColor = "#00000000",
                FontSize = "32px", FontFace = "\"EB Garamond\", sans-serif" };
        /// <summary>
        /// Alpha channel of the floor active colour; starts at 255 and is rewritten by every write
        /// of FbsFloorActiveBackColor.
        /// </summary>
        public int FbsFloorActiveBackAlpha { get; set; } = 255;
        /// <summary>
        /// Floor dimensions, event width and page size share the directory defaults.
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
        /// Stored file name of the uploaded Fbs background; null or empty selects the bundled
        /// video.
        /// </summary>
        public string FbsBackgroundFile { get; set; }
        public string FbsBackgroundHash { get; set; }
        /// <summary>
        /// Adds the "~/" root marker to FbsBackgroundUrl.
        /// </summary>
        [NotMapped]
        public string FbsRelativeBackgroundUrl
        {
            get
            {
                return "~/" + FbsBackgroundUrl;
            }
        }
        /// <summary>
        /// FBS_UPLOAD_PATH plus the stored file name, e.g. "uploads/bg.mp4", or the bundled
        /// "images/fbs/Luxury_BG.mp4" when FbsBackgroundFile is null or empty.
        /// </summary>
        [NotMapped]
        public string FbsBackgroundUrl
        {
            get
            {
                if (!String.IsNullOrEmpty(FbsBackgroundFile))
                    return FBS_UPLOAD_PATH + FbsBackgroundFile;
                else
                    return "images/fbs/Luxury_BG.mp4";
            }
        }
        /// <summary>
        /// Stored file name of the uploaded Fbs border; null or empty selects the bundled border
        /// image.
        /// </summary>
        public string FbsBorderFile { get; set; }
        public string FbsBorderHash { get; set; }
        /// <summary>
        /// Adds the "~/" root marker to FbsBorderUrl.
        /// </summary>
        [NotMapped]
        public string FbsRelativeBorderUrl
        {
            get
            {
                return "~/" + FbsBorderUrl;
            }
        }
        /// <summary>
        /// FBS_UPLOAD_PATH plus FbsBorderFile, or "images/fbs/Border.png" when no border file is
        /// set.
        /// </summary>
        [NotMapped]
        public string FbsBorderUrl
        {
            get
            {
                if (!String.IsNullOrEmpty(FbsBorderFile))
                    return FBS_UPLOAD_PATH + FbsBorderFile;
                else
                    return "images/fbs/Border.png";
            }
        }
    }
}
