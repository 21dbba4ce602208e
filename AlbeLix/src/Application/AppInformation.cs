using System.Collections.Generic;

namespace AlbeLix.Application
{
	/// <summary>
	/// wich can have different sources - like command line args or app.config files
	/// </summary>
	public class AppInformation
	{
		public string CompanyName { get; set; }
		public string Name { get; set; } // e.G. themes, poweralarm, azeroth, w-diag
		public string Affiliate { get; set; }
		public string Version { get; set; }
		public string Title { get; set; }
		public string BuildId { get; set; }
		public string BuildNumber { get; set; }

		private Dictionary<string, string> _keyValues;
		public Dictionary<string, string> KeyValues
		{
			get { return _keyValues ?? (_keyValues = new Dictionary<string, string>()); }
			set { _keyValues = value; }
		}
	}
}
