/*
 * A plain set of public fields describing one player screen; the activation handler has the screen
 * file reader fill it and then uses its TCP host and port to reach the player.
 */
namespace Eltador
{
	/// <summary>
	/// Summary description for ScreenDescriptor.
	/// </summary>
	public class ScreenDescriptor
	{
		public string ScrName;
		public int WinScrIndex;
		public int Left;
		public int Top;
		public int Width;
		public int Height;
		public byte BackColorR;
		public byte BackColorG;
		public byte BackColorB;
		public string TcpHostname; // socket
		public int	TcpPortNo; // socket
		public byte ComPort; // comm
		public bool RestartOnPublish;
		public int LiveCaptureTimerDelay;
		public bool KillViaTakenPort;
		public bool QuitIfPortTaken;
	}
}
