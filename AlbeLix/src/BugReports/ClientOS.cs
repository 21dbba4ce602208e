/*
 * Holds operating system details for a bug report and writes them as "Label:value" lines, with the
 * NetVersions entries joined by commas.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;

namespace AlbeLix.BugReports
{
	public class ClientOS
	{
		public ClientOS()
		{
			// Starts with an empty list, so ToString prints "NetVersions:" with nothing after it
			// until entries are added.
			NetVersions = new List<string>();
		}

		public string Family { get; set; }
		public string Edition { get; set; }
		public string Version { get; set; }
		public string Details { get; set; }
		public int Architecture { get; set; }
		public int Revision { get; set; }
		public string Language { get; set; }
		public int ServicePack { get; set; }
		public List<string> NetVersions { get; set; }

		public override string ToString()
		{
			StringBuilder result = new StringBuilder();
			result.AppendLine("Family:" + Family);
			result.AppendLine("Edition:" + Edition);
			result.AppendLine("Version:" + Version);
			result.AppendLine("Details:" + Details);
			result.AppendLine("Architecture:" + Architecture);
			result.AppendLine("Revision:" + Revision);
			result.AppendLine("Language:" + Language);
			result.AppendLine("ServicePack:" + ServicePack);
			// Example: entries "2.0" and "4.0" give the line "NetVersions:2.0, 4.0".
			result.AppendLine("NetVersions:" + string.Join(", ", NetVersions));
			return result.ToString();
		}
	}
}
