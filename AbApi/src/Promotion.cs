/*
 * Reads one promotion entry from XML: a target, an image, a button text and an optional from/until
 * window in dd.MM.yyyy form. Missing elements leave their fields null or unbounded. The target URL
 * also serves as the ignore key and, after the KEYPROMOSHOWNTIMES prefix, as the settings key for
 * a show counter.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.Globalization;
using AbGui;
using AbGui.Controls.NotifyIcon;
using System.Windows.Controls;
using System.Windows;
using AlbeLix;
using AbGui.Commands;
using System.Windows.Controls.Primitives;
using AbSettings;

namespace AbApi
{
	class Promotion
	{
		public const string KEY_LASTPROMOTIONSHOWN = "key_lastpromoshowndate_";
		public const string KEYPROMOSHOWNTIMES = "key_promoshowntimes_";
		public string targetUrl;
		public string imageUrl;
		public string buttonText;
		public string IgnoreKey
		{
			get
			{
				return targetUrl;
			}
		}

		public string ShownTimesKeyString
		{
			get
			{
				return KEYPROMOSHOWNTIMES + targetUrl;
			}
		}

		/// <summary>
		/// The defaults mean no start or end limit when an element is absent.
		/// </summary>
		public DateTime from = DateTime.MinValue;
		public DateTime until = DateTime.MaxValue;

		public Promotion(XElement xElement)
		{
			if (xElement.Element("target") != null)
			{
				targetUrl = xElement.Element("target").Value;
			}
			if (xElement.Element("image") != null)
			{
				imageUrl = xElement.Element("image").Value;
			}

			if (xElement.Element("buttontext") != null)
			{
				buttonText = xElement.Element("buttontext").Value;
			}

			if (xElement.Element("from") != null)
			{
				// ParseExact throws a FormatException for any text not in exactly dd.MM.yyyy form,
				// so the constructor fails.
				from = DateTime.ParseExact(xElement.Element("from").Value,"dd.MM.yyyy",CultureInfo.InvariantCulture);
			}
			if (xElement.Element("until") != null)
			{
				// The time 23:59:59 is appended, so the whole last day still falls inside the
				// window.
				until = DateTime.ParseExact(xElement.Element("until").Value +" 23:59:59", "dd.MM.yyyy HH:mm:ss",CultureInfo.InvariantCulture);
			}
		}
	}
}
