/*
 * Bundles the exception, sender, application and operating system details of one report, and joins
 * their texts in that order.
 */
using System.Text;

namespace AlbeLix.BugReports
{
	/// <summary>
	/// falls wir es in Zukunft noch mal erweitern wollen ...
	/// </summary>
	public class BugReport
	{
		public BugReport() { }
		public BugReport(ExceptionInfo ex, Sender sender, AppInfo appInfo, ClientOS clientOs)
		{
			ExceptionInfo = ex;
			Sender = sender;
			AppInfo = appInfo;
			ClientOs = clientOs;
		}

		public Sender Sender { get; set; }
		public AppInfo AppInfo { get; set; }
		public ExceptionInfo ExceptionInfo { get; set; }
		public ClientOS ClientOs { get; set; }

		/// <summary>
		/// All four parts must be set, because each one's ToString is called without a null check.
		/// </summary>
		public override string ToString()
		{
			StringBuilder result = new StringBuilder();
			result.AppendLine(ExceptionInfo.ToString());
			result.AppendLine(Sender.ToString());
			result.AppendLine(AppInfo.ToString());
			result.AppendLine(ClientOs.ToString());
			return result.ToString();
		}

		/// <summary>
		/// Constant 2 for every report.
		/// </summary>
		public int ReportVersion { get { return 2; } }
	}
}
