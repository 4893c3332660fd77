namespace EmsCommandCenter
{
    /// <summary>
    /// Command waiting for a display's monitor.
    /// </summary>
    public enum MonitorCommand
    {
        None
    }

    /// <summary>
    /// Phase of a display group's publish (PublishInProgress).
    /// </summary>
    public enum PublishPhases
    {
        None
    }

    /// <summary>
    /// Phase of one display's part of a publish (PublishDisplayInProgress).
    /// </summary>
    public enum DisplayPublishPhases
    {
        None
    }

    /// <summary>
    /// Raised by PublishLister when the player's file list has ended.
    /// </summary>
    public delegate void ProcessHandler();
}

// Namespaces that files import without using any of their types.
namespace JalvoZo.Services { }
namespace JalvoZo.Database { }
namespace EmsCommandCenter.Models { }
namespace EmsLicenseBox { }
