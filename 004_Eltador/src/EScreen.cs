namespace Eltador
{
	/// <summary>
	/// A structure to define the playback dimensions.
	/// </summary>
	public struct EScreen
	{
		/// <summary>
		/// Indicates whether the screen files are in 16:9 format.
		/// </summary>
		public bool Wide;
		/// <summary>
		/// Indicates whether specific frames are dynamically resizable by the screen software based on the frame data.
		/// </summary>
		public bool Resizable;
		/// <summary>
		/// Width, Height and the colour components have no range checks in this struct.
		/// </summary>
		public int Width;
		public int Height;
		public int BackColorR;
		public int BackColorG;
		public int BackColorB;
	}
}
