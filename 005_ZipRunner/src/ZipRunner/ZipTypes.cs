/*
 * Declares enums for alpha style, run mode and positioning, plus an interface whose Load takes a
 * ZipExe.
 */
using TELLERA;
using System;
using System.Windows.Forms;

namespace ZipRunner
{
    public enum AlphaStyle { None, Boolean, Scale };
    public enum ZipMode { Executing, Configuring, Previewing, Creating }
    public enum PositionMode { Pixel, Percentage,  Fixed }
    public interface ZipConfiguration
    {
        void Load(ZipExe zip);
    }
}
