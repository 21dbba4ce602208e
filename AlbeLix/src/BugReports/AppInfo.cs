/*
 * Carries the application details attached to a bug report and renders them as one "Label:value"
 * line per field, in a fixed order.
 */
using System.Text;

namespace AlbeLix.BugReports
{
	public class AppInfo
	{
		public AppInfo() { }

		public string Name { get; set; }
		public string VersionNumber { get; set; }
		public string Language { get; set; }
		public string LicenseType { get; set; }
		public string Affiliate { get; set; }
		public string BuildId { get; set; }
		public string BuildNumber { get; set; }
		public string Log { get; set; }

		/// <summary>
		/// Log is left out of the text, and a null field prints as nothing after its label.
		/// </summary>
		public override string ToString()
		{
			StringBuilder result = new StringBuilder();
			result.AppendLine("Application:" + Name);
			result.AppendLine("VersionNumber:" + VersionNumber);
			result.AppendLine("Language:" + Language);
			result.AppendLine("LicenseType:" + LicenseType);
			result.AppendLine("Affiliate:" + Affiliate);
			result.AppendLine("BuildId:" + BuildId);
			result.AppendLine("BuildNumber:" + BuildNumber);
			return result.ToString();
		}
	}
}
