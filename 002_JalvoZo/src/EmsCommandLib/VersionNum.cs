namespace EmsCommandLib;
/// <summary>
/// used by the client applications to verify they are up to date with the server applications.  This
/// version number can be adjusted manually - it's fine if there are gaps between versions.  Adjusting the 
/// number prevents Clients from receiving responses from older versions of the servers.
/// </summary>
public class VersionNum
{
    /// <summary>
    /// Raise this whenever clients must stop accepting responses from older servers; gaps between
    /// numbers are allowed.
    /// </summary>
    public const int Number = 1630;
}
