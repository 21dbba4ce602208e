/*
 * Captures an exception's type, message, source and stack trace as strings, nesting inner
 * exceptions recursively, so reports can be printed and compared.
 */
using System;
using System.Text;

namespace AlbeLix.BugReports
{
	public class ExceptionInfo
	{
		public ExceptionInfo()
		{ }
		/// <summary>
		/// ex must not be null; a chain of three exceptions yields three nested levels.
		/// </summary>
		public ExceptionInfo(Exception ex)
		{
			Message = ex.Message;
			Source = ex.Source;
			StackTrace = ex.StackTrace;
			Type = ex.GetType().ToString();
			if (ex.InnerException != null)
				InnerExceptionInfo = new ExceptionInfo(ex.InnerException);
		}
		public string Type { get; set; }
		public string Message { get; set; }
		public string Source { get; set; }
		public string UserComment { get; set; }
		public string StackTrace { get; set; }
		public ExceptionInfo InnerExceptionInfo { get; set; }

		/// <summary>
		/// Inner details are appended after this level's lines, so the outermost exception prints
		/// first.
		/// </summary>
		public override string ToString()
		{
			StringBuilder result = new StringBuilder();
			result.AppendLine("Type:" + Type);
			result.AppendLine("Message:" + Message);
			result.AppendLine("Source:" + Source);
			result.AppendLine("StackTrace:" + StackTrace);
			if (InnerExceptionInfo != null)
			{
				result.AppendLine(InnerExceptionInfo.ToString());
			}
			return result.ToString();
		}
		/// <summary>
		/// we're interested in getting unique/single exceptions...
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			// Two infos are equal when type, message, source and stack trace match; UserComment
			// and the inner chain are ignored.
			if (obj == null) return false;
			ExceptionInfo ei = obj as ExceptionInfo;
			if (ei == null) return false;
			return (string.Equals(Type, ei.Type) && string.Equals(Message, ei.Message) && string.Equals(Source, ei.Source) && string.Equals(StackTrace, ei.StackTrace));
		}
		public override int GetHashCode()
		{
			// Matches Equals: equal fields give the same concatenated string and so the same hash.
			return (Type + Message + Source + StackTrace).GetHashCode();
		}
	}
}
