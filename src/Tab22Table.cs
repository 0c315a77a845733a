using System;

namespace MsgViewer
{
	/// <summary>
	/// One row of the extraction status table: a folder, its xml file count, the files that gave
	/// a new address, the addresses saved and the status ("In Progress", "Complete", "Error" or
	/// "Aborted").
	/// </summary>
	public class Tab22Table
	{
		public string FolderPath { get; set; }
		public string TotalCount { get; set; }
		public string ProcessedCount { get; set; }
		public string AddressCount { get; set; }
		public string Status { get; set; }

		public Tab22Table (string folderPath, string totalCount, string processedCount, string addressCount, string status)
		{
			FolderPath = folderPath;
			TotalCount = totalCount;
			ProcessedCount = processedCount;
			AddressCount = addressCount;
			Status = status;
		}
	}
}
