namespace Eltador
{
	/// <summary>
	/// A structure to maintain a file's informational fields.
	/// </summary>
	public struct EMSFile
	{
		/// <summary>
		/// The name of a file.
		/// </summary>
		public string FileName;
		/// <summary>
		/// The name of the file's creator or author.
		/// </summary>
		public string Author;
		/// <summary>
		/// The date on which the file was created.
		/// </summary>
		public string DateCreated;
		/// <summary>
		/// Any comments pertaining to the file.
		/// </summary>
		public string Comments;
		/// <summary>
		/// The type of content contained within the file.
		/// </summary>
		public string ContentType;
	}
}
