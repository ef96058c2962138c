using System;

namespace CalteBex.Gadgets
{
	/// <summary>
	/// Utility class for getting and setting file size, and converting
	/// a file size to an "English string" with units (e.g., "Bytes", or "KB", or "MB").
	/// </summary>
	public class FileSizeString
	{
		const string MB = "MB";
		const string KB = "KB";
		const string Bytes = "Bytes";

		/// <summary>
		/// Sizes are shown in units of 1024 and the tests are strict, so 1024 stays "1024 Bytes",
		/// 2048 gives "2 KB" and 1572864 gives "1.5 MB".
		/// </summary>
		public static string FormatFileByteSize(long NumBytes)
		{
			if(NumBytes > 0x100000)
			{
				float NumMBytes = NumBytes / 1048576.0f; 
				return string.Format("{0:######.##} MB", NumMBytes);
			}
			else if(NumBytes > 0x400)
			{
				float NumKBytes = NumBytes / 1024.0f;
				return string.Format("{0:######.##} KB", NumKBytes);
			}
			else
			{
				return string.Format("{0} Bytes", NumBytes);
			}
		}

		/// <summary>
		/// Gets a long number representing the size of the file
		/// from a string of the form "N units", where N is a
		/// number formatted for a string (e.g., "14868 Bytes", "20 KB", "1.443 MB")
		/// </summary>
		/// <param name="formattedString">A formatted string representing the file size</param>
		/// <returns>A long number representing the file size</returns>
		public static long GetFileByteSize(string formattedString)
		{
			long numMultiplier = 1; // This will be incremented appropriately below based on the units in the string, if there are any.

			long fileSize = 0; // file size in bytes

			try 
			{
				// The multipliers are powers of 1024, as FormatFileByteSize writes them.
				if(formattedString.EndsWith(MB))
				{
					numMultiplier = 1048576;
				}
				else if(formattedString.EndsWith(KB))
				{
					numMultiplier = 1024;
				}
        
				string[] separators = new string[]{" "};
				string[] file_stuff = formattedString.Split(separators, StringSplitOptions.RemoveEmptyEntries);
				string s_file_size = file_stuff[0];

				// Convert.ToSingle parses with the current culture's decimal separator.
				fileSize = (long)(Convert.ToSingle(s_file_size) * numMultiplier);
			}
			catch
			{}

			return fileSize;
		}
	}
}
