namespace DalteZo
{
    /// <summary>
    /// How PlayerClient reaches the pull and preview servers. Any value other than the FTP and
    /// HTTP ones is served over SFTP by PlayerClient's default branch.
    /// </summary>
    public enum FtpModeType
    {
        Ftp,
        FtpOverTls,
        Http,
        Https,
        Sftp
    }
}
