namespace Eltador
{
	/// <summary>
	/// A structure that defines the playback area and occurrences of a frame. 
	/// </summary>
	public struct EFrame
	{
		/// <summary>
		/// The primary key in the parent class of this struct, serving as a unique identifier for each frame.
		/// </summary>
		public int FrameID;
		/// <summary>
		/// Frame position and size, with the same field names the screen descriptor uses.
		/// </summary>
		public int Left;
		public int Top;
		public int Width;
		public int Height;
		/// <summary>
		/// Identifies the period between frame transitions.
		/// </summary>
		public int Delay;
		/// <summary>
		/// Indicates whether or not playitems should be played sequentially.
		/// </summary>
		public bool Shuffle;
		/// <summary>
		/// The number of times this frame should be played.  A value of zero represents an infinite loop.
		/// </summary>
		public int Repeat;
	}
}
