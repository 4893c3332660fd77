/*
 * Stores a text format as background and foreground red, green, blue and alpha integers plus a
 * font face, size name and bold, italic and underline flags. Only these fields and the ID are
 * mapped to the database. The hex string properties are unmapped views that read or write the
 * channel integers. Styles builds an inline CSS declaration string from all of them, using
 * NameSizeToPoint for the size. CopyFrom copies one format onto another through the hex strings.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoZo.Models;

public class HtmlFormat
{
    /// <summary>
    /// The key is an identity column, so the database assigns it on insert.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [System.ComponentModel.DataAnnotations.Key]
    public int ID { get; set; }

    public int BackRed { get; set; }
    public int BackGreen { get; set; }
    public int BackBlue { get; set; }
    /// <summary>
    /// Starts at 255, so a new background is fully opaque in the #RRGGBBAA form.
    /// </summary>
    public int BackAlpha { get; set; } = 255;

    [NotMapped]
    [DisplayName("Background Color")]
    public string BackColor
    {
        // X2 writes each channel as two uppercase hex digits. For example, red 129, green 89, blue
        // 159 and alpha 255 give #81599FFF.
        get => $"#{BackRed:X2}{BackGreen:X2}{BackBlue:X2}{BackAlpha:X2}";
        set
        {
            if (value.StartsWith("#"))
                value = value.Substring(1);
            // A channel changes only when the string is long enough and its pair parses as hex.
            // Otherwise it keeps its old value, so "#FF00" updates red and green only.
            if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var r))
                BackRed = r;
            if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var g))
                BackGreen = g;
            if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var b))
                BackBlue = b;
            // A missing or unparsable alpha pair resets BackAlpha to 255, so assigning a six-digit
            // color makes the background opaque.
            if (value.Length >= 8 && int.TryParse(value.Substring(6, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var a))
                BackAlpha = a;
            else
                BackAlpha = 255;
        }
    }

    /// <summary>
    /// This gives the same red, green and blue without the alpha pair. Its setter never touches
    /// BackAlpha.
    /// </summary>
    [NotMapped]
    public string BackColorNoAlpha
    {
        get => $"#{BackRed:X2}{BackGreen:X2}{BackBlue:X2}";
        set
        {
            if (value.StartsWith("#"))
                value = value.Substring(1);
            if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var r))
                BackRed = r;
            if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var g))
                BackGreen = g;
            if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var b))
                BackBlue = b;
        }
    }

    /// <summary>
    /// The default foreground is #81599FFF, opaque.
    /// </summary>
    public int ForeRed { get; set; } = 0x81;
    public int ForeGreen { get; set; } = 0x59;
    public int ForeBlue { get; set; } = 0x9F;
    public int ForeAlpha { get; set; } = 0xFF;

    [NotMapped]
    [DisplayName("Foreground Color")]
    public string ForeColor
    {
        get => $"#{ForeRed:X2}{ForeGreen:X2}{ForeBlue:X2}{ForeAlpha:X2}";
        set
        {
            if (value.StartsWith("#"))
                value = value.Substring(1);
            if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var r))
                ForeRed = r;
            if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var g))
                ForeGreen = g;
            if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var b))
                ForeBlue = b;
            // Unlike BackColor, a missing alpha pair leaves ForeAlpha unchanged. Setting "#000000"
            // after alpha 80 keeps 80.
            if (value.Length >= 8 && int.TryParse(value.Substring(6, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var a))
                ForeAlpha = a;
        }
    }

    [NotMapped]
    public string ForeColorNoAlpha
    {
        get => $"#{ForeRed:X2}{ForeGreen:X2}{ForeBlue:X2}";
        set
        {
            if (value.StartsWith("#"))
                value = value.Substring(1);
            if (value.Length >= 2 && int.TryParse(value.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var r))
                ForeRed = r;
            if (value.Length >= 4 && int.TryParse(value.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var g))
                ForeGreen = g;
            if (value.Length >= 6 && int.TryParse(value.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var b))
                ForeBlue = b;
        }
    }

    [DisplayName("Font Face")]
    public string FontFace { get; set; } = "Tahoma";

    /// <summary>
    /// Holds either a size name known to NameSizeToPoint or a raw size that it passes through.
    /// </summary>
    [DisplayName("Font Size")]
    public string FontSize { get; set; } = "Default";

    [NotMapped]
    string FontSizeHtml => NameSizeToPoint(FontSize);

    [DisplayName("Bold")]
    public bool FontBold { get; set; }
    [DisplayName("Italic")]
    public bool FontItalic { get; set; }
    [DisplayName("Underline")]
    public bool FontUnderline { get; set; }

    [NotMapped]
    string FontBoldHtml => FontBold ? "bold" : "normal";
    [NotMapped]
    string FontItalicHtml => FontItalic ? "italic" : "normal";
    [NotMapped]
    string FontDecoration => FontUnderline ? "underline" : "none";

    /// <summary>
    /// Declarations come out in a fixed order, each ending with a semicolon. The colors are always
    /// the eight-digit forms, and the size is already resolved, e.g. "font-size: 14pt; font-family:
    /// Tahoma; ...".
    /// </summary>
    [NotMapped]
    public string Styles =>
          "font-size: " + FontSizeHtml
            + "; font-family: " + FontFace
            + "; color: " + ForeColor
            + "; background-color: " + BackColor
            + "; font-weight: " + FontBoldHtml
            + "; font-style: " + FontItalicHtml
            + "; text-decoration: " + FontDecoration + ";";

    /// <summary>
    /// Maps named sizes to point values. Both null and "Default" give 14pt, the same as "Body".
    /// </summary>
    string NameSizeToPoint(string name)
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
            default:
                // Unknown text passes through: "18px" stays as it is, while "18" becomes "18pt".
                // The match is case-sensitive, so "default" also lands here and becomes
                // "defaultpt".
                if (name.EndsWith("px"))
                    return name;
                else
                    return name + "pt";
        }
    }

    /// <summary>
    /// Copies colors, font and flags but not ID, so the target keeps its own database identity.
    /// </summary>
    public void CopyFrom(HtmlFormat source)
    {
        // The source getters always emit eight digits, so these assignments carry all four
        // channels of each color, alpha included.
        BackColor = source.BackColor;
        ForeColor = source.ForeColor;
        FontFace = source.FontFace;
        FontSize = source.FontSize;
        FontBold = source.FontBold;
        FontItalic = source.FontItalic;
        FontUnderline = source.FontUnderline;
    }
}
