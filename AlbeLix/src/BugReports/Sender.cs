/*
 * Identifies who sent a report by e-mail address and installation id, printed one per line.
 */
using System.Text;

namespace AlbeLix.BugReports
{
    public class Sender
    {
        public Sender(string email, string guid)
        {
            EmailAddress = email;
            InstallationId = guid;
        }
        public string EmailAddress { get; set; }
        public string InstallationId { get; set; }

        /// <summary>
        /// InstallationId must not be null, because ToString is called on it.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(EmailAddress);
            sb.AppendLine(InstallationId.ToString());
            return sb.ToString();
        }
    }
}
