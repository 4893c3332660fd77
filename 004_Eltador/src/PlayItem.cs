namespace Eltador
{
	/// <summary>
	/// A structure that identifies a file's role within a frame.
	/// </summary>
	public struct PlayItem
	{
		/// <summary>
		/// The primary key in the parent class of this struct, serving as a unique identifier.
		/// </summary>
		public int PlayItemID;
		/// <summary>
		/// Links the item to EFrame.FrameID; nothing here checks that such a frame exists.
		/// </summary>
		public int FrameID;
		/// <summary>
		/// The relative path and file name of a file, eg., "images/fire.wmv".
		/// </summary>
		public string FileName;
		/// <summary>
		/// The period of playback time for the file.
		/// </summary>
		public int Delay;
		/// <summary>
		/// The order of the file relative to the other files in the frame.
		/// </summary>
		public int Order;
	}
}
