using System.Windows.Forms;

namespace EMSScreen
{
    /// <summary>
    /// The type of PlayItem.PowerPoint. PowerPoint files (.ppt .pps .pptx .ppsx) are shown in the
    /// web browser control, so nothing creates this viewer and it has no members of its own.
    /// </summary>
    public class PowerPointViewer : UserControl
    {
    }
}
