/*
 * Describes how a piece of text is styled, using separate integer color channels plus font
 * settings, with ID assigned by the database. The string color properties read and write those
 * channels as hex text. Styles combines colors and fonts into one inline CSS declaration string,
 * turning the size name and the three flags into CSS values through the private helpers. CopyFrom
 * moves everything but ID from another instance by going through the color strings.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;

namespace JalvoZo.Models
{
    public class HtmlFormat
    {
        /// <summary>
        /// Identity key: the database assigns the value on insert, and CopyFrom never copies it.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int ID { get; set; }
        public int BackRed { get; set; }
        public int BackGreen { get; set; }
        public int BackBlue { get; set; }
        public int BackAlpha { get; set; } = 255;
        public int ForeRed { get; set; } = 129;
        public int ForeGreen { get; set; } = 89;
        public int ForeBlue { get; set; } = 159;
        public int ForeAlpha { get; set; } = 255;

        /// <summary>
        /// Not stored; reads and writes the channels as #RRGGBBAA with alpha last. The setter
        /// strips one leading '#', then parses each two-digit hex pair present. A missing or
        /// non-hex pair leaves that channel as it was, except alpha, which falls back to 255.
        /// Example: "#102030" sets 16, 32, 48 and alpha 255. A null value throws at StartsWith.
        /// </summary>
        [NotMapped]
        [DisplayName("Background Color")]
        public string BackColor
        {
            get => string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", BackRed, BackGreen, BackBlue, BackAlpha);
            set
            {
                if (value.StartsWith("#")) value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int number))
                    BackRed = number;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number))
                    BackGreen = number;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number))
                    BackBlue = number;
                if (value.Length >= 8 && int.TryParse(value.Substring(6, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number))
                    BackAlpha = number;
                else BackAlpha = 255;
            }
        }

        /// <summary>
        /// Same parsing as BackColor without the alpha pair. The getter drops alpha and the setter
        /// never touches BackAlpha, so "#FF0000" here keeps any earlier alpha in BackColor.
        /// </summary>
        [NotMapped]
        public string BackColorNoAlpha
        {
            get => string.Format("#{0:X2}{1:X2}{2:X2}", BackRed, BackGreen, BackBlue);
            set
            {
                if (value.StartsWith("#")) value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int number))
                    BackRed = number;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number))
                    BackGreen = number;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number))
                    BackBlue = number;
            }
        }

        /// <summary>
        /// Same format as BackColor, but when the value has no valid alpha pair, ForeAlpha keeps
        /// its previous value instead of resetting to 255.
        /// </summary>
        [NotMapped]
        [DisplayName("Foreground Color")]
        public string ForeColor
        {
            get => string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", ForeRed, ForeGreen, ForeBlue, ForeAlpha);
            set
            {
                if (value.StartsWith("#")) value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int number))
                    ForeRed = number;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number))
                    ForeGreen = number;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number))
                    ForeBlue = number;
                if (value.Length >= 8 && int.TryParse(value.Substring(6, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number))
                    ForeAlpha = number;
            }
        }

        /// <summary>
        /// Six-digit form of ForeColor; ForeAlpha is neither written nor changed.
        /// </summary>
        [NotMapped]
        public string ForeColorNoAlpha
        {
            get => string.Format("#{0:X2}{1:X2}{2:X2}", ForeRed, ForeGreen, ForeBlue);
            set
            {
                if (value.StartsWith("#")) value = value.Substring(1);
                if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int number))
                    ForeRed = number;
                if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number))
                    ForeGreen = number;
                if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number))
                    ForeBlue = number;
            }
        }

        [DisplayName("Font Face")]
        public string FontFace { get; set; } = "Tahoma";
        /// <summary>
        /// Holds a size name or a number, turned into a CSS size by NameSizeToPoint.
        /// </summary>
        [DisplayName("Font Size")]
        public string FontSize { get; set; } = "Default";

        [NotMapped]
        private string FontSizeHtml => NameSizeToPoint(FontSize);

        [DisplayName("Bold")]
        public bool FontBold { get; set; }
        [DisplayName("Italic")]
        public bool FontItalic { get; set; }
        [DisplayName("Underline")]
        public bool FontUnderline { get; set; }

        /// <summary>
        /// These three private properties map the bold, italic and underline flags to the CSS
        /// keywords Styles writes.
        /// </summary>
        [NotMapped]
        private string FontBoldHtml
        {
            get
            {
                if (!FontBold) return "normal";
                return "bold";
            }
        }

        [NotMapped]
        private string FontItalicHtml
        {
            get
            {
                if (!FontItalic) return "normal";
                return "italic";
            }
        }

        [NotMapped]
        private string FontDecoration
        {
            get
            {
                if (!FontUnderline) return "none";
                return "underline";
            }
        }

        /// <summary>
        /// Builds the inline CSS text from all settings, with colors in the eight-digit form. With
        /// defaults it yields font-size: 14pt; font-family: Tahoma; color: #81599FFF;
        /// background-color: #000000FF; font-weight: normal; font-style: normal; text-decoration:
        /// none;
        /// </summary>
        [NotMapped]
        public string Styles
        {
            get
            {
                return
                    "font-size: " + FontSizeHtml + "; " +
                    "font-family: " + FontFace + "; " +
                    "color: " + ForeColor + "; " +
                    "background-color: " + BackColor + "; " +
                    "font-weight: " + FontBoldHtml + "; " +
                    "font-style: " + FontItalicHtml + "; " +
                    "text-decoration: " + FontDecoration + ";"
                    ;
            }
        }

        /// <summary>
        /// Maps named sizes to fixed point sizes, with null, "Default" and "Body" all giving 14pt.
        /// Any other text passes through when it ends in "px" and otherwise gets "pt" appended, so
        /// "18" becomes 18pt and "18px" stays 18px.
        /// </summary>
        private string NameSizeToPoint(string name)
        {
            switch (name)
            {
                case null:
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
            }
            if (name.EndsWith("px")) return name;
            return name + "pt";
        }

        /// <summary>
        /// Copies colors through the eight-digit strings, so all four channels of each color, alpha
        /// included, carry over; ID is left unchanged. The source must not be null.
        /// </summary>
        public void CopyFrom(HtmlFormat source)
        {
            BackColor = source.BackColor;
            ForeColor = source.ForeColor;
            FontFace = source.FontFace;
            FontSize = source.FontSize;
            FontBold = source.FontBold;
            FontItalic = source.FontItalic;
            FontUnderline = source.FontUnderline;
        }
    }
}
