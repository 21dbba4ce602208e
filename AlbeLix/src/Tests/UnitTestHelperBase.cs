/*
 * Test helpers that collect problems into a dictionary, keyed by a short title with a longer hint
 * as the value, and then report them. ReportUpdateXmlProblems downloads an update-info XML file
 * and adds a problem if the file is missing, lacks a LatestApplicationVersion element, holds
 * another version or cannot be read. ReportPadProblems turns the dictionary into a marked one-line
 * summary and a problems.txt description in the working directory, and prints both to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

namespace AlbeLix.Tests
{
    public class UnitTestHelperBase
    {
        /// <summary>
        /// Use this method in a custom test case to add potential problems
        /// </summary>
        /// <param name="Problems">The object instance to your problem list.</param>
        public static void ReportUpdateXmlProblems(ref Dictionary<string, string> Problems, float AppVersion, string updateUrl)
        {
           // A zero version or empty URL means the test itself is not set up, so this throws
           // instead of recording a problem.
           if (AppVersion == 0.0 || String.IsNullOrEmpty(updateUrl))
                throw new System.ApplicationException("Please make sure that the parameters 'AppVersion' and 'updateUrl' are properly configured");
            string updateXmlContent = Internet.InternetTools.DownloadURL(updateUrl);
            // Anything that does not start with an XML declaration after leading whitespace,
            // including an empty download, counts as a missing file.
            if (String.IsNullOrEmpty(updateXmlContent) || !updateXmlContent.TrimStart().StartsWith("<?xml"))
            {
                // Each Add is guarded by ContainsKey, so calling this again with the same
                // dictionary does not throw on a duplicate key and each problem appears once.
                if (!Problems.ContainsKey("No UpdateInfo.xml found"))
                    Problems.Add("No UpdateInfo.xml found", "Make sure you have an UpdateInfo.xml under " + updateUrl +
                        " or that your UnitTest looks for the right place.");
            }
            else
            {
                try
                {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the downloaded
                    // text are not fetched.
                    doc.XmlResolver = null;
                    doc.LoadXml(updateXmlContent);
                    System.Xml.XmlNodeList xn = doc.GetElementsByTagName("LatestApplicationVersion");
                    if (xn.Count < 1)
                    {
                        if (!Problems.ContainsKey("No tag 'LatestApplicationVersion' found"))
                            Problems.Add("No tag 'LatestApplicationVersion' found", "Make sure your UpdateInfo.xml file under " + updateUrl + 
                                " has an Element 'LatestApplicationVersion' where the official version number" + AppVersion + " is set");
                    }
                    else
                    {
                        // Only the first LatestApplicationVersion element counts. The en-US number
                        // format reads "1.5" as 1.5 whatever the machine's culture, and a
                        // non-numeric value throws into the catch below. The comparison is exact
                        // float equality, so "1.50" still matches 1.5.
                        float xmlAppVersion = Single.Parse(xn[0].InnerText, 
                            new System.Globalization.CultureInfo("en-US").NumberFormat);
                        if (xmlAppVersion != AppVersion && !Problems.ContainsKey("UpdateInfo.xml Version wrong"))
                            Problems.Add("UpdateInfo.xml Version wrong", "Your application has another version than noted in " + updateUrl);
                    }
                } catch(Exception)
                    {
                    // Reached for malformed XML as well as for a version text that fails to parse.
                    if (!Problems.ContainsKey("Exception while reading UpdateInfo.xml"))
                        Problems.Add("Exception while reading UpdateInfo.xml", "Make sure you have a valid UpdateInfo.xml under " + updateUrl +
                                    " or that your UnitTest works correctly.");
                }
            }
        }

        public static void ReportPadProblems(string AppVersion, string AppYear, Dictionary<string, string> Problems)
        {
            // Report problems
            if (Problems.Count > 0)
            {
                StringBuilder problemText = new StringBuilder();
                problemText.AppendLine();
                problemText.Append("###<span style='font-size:xx-small;color:red;'><a href='");
                // this will create the link to the remote file
                string currentDirectory = System.IO.Directory.GetCurrentDirectory();              
                // Inside a path containing \workspace\, the link becomes relative from that
                // folder, with workspace renamed ws and backslashes turned into slashes.
                // C:\build\workspace\App\bin gives ws/App/bin/problems.txt. Replace changes every
                // occurrence of workspace, not only the first. Any other path is used as the full
                // local path.
                int posWorkspace = -1;
                if (currentDirectory.Contains("\\workspace\\"))
                    posWorkspace = currentDirectory.IndexOf("\\workspace\\");

                if (posWorkspace >= 0)
                {
                    currentDirectory = currentDirectory.Substring(posWorkspace);
                    currentDirectory = currentDirectory.TrimStart(new char[] { '\\' });
                    currentDirectory = currentDirectory.Replace("workspace", "ws");
                    problemText.Append(currentDirectory.Replace('\\', '/'));
                    problemText.Append("/problems.txt'>Problems</a><br />");
                }
                else
                {
                    problemText.Append(currentDirectory);
                    problemText.Append("\\problems.txt'>Problems</a><br />");
                }
                // After the link come the version, the year and each problem key followed by ';',
                // so the summary line lists titles only and the hints go to the description.
                problemText.Append("V" + AppVersion + " (" + AppYear + ") ");
                foreach (String key in Problems.Keys)
                {
                    problemText.Append(key);
                    problemText.Append(';');
                }
                problemText.AppendLine("</span>###");
                StringBuilder problemTextDescription = new StringBuilder();
                problemTextDescription.AppendLine("Description:");
                foreach (KeyValuePair<String, String> ent in Problems)
                {
                    problemTextDescription.Append(ent.Key);
                    problemTextDescription.Append(": ");
                    problemTextDescription.AppendLine(ent.Value);
                }
                // write description as file to wd
                string descrText = problemTextDescription.ToString();
                try
                {
                    // Errors on both delete and write are ignored, so a locked or read-only
                    // problems.txt does not stop the console report below.
                    System.IO.File.Delete("problems.txt");
                }
                catch (Exception)
                {
                }
                System.IO.StreamWriter sw;
                try
                {
                    // The relative name resolves against the current directory, the same folder
                    // the link above was built from.
                    sw = System.IO.File.CreateText("problems.txt");
                    sw.Write(descrText);
                    sw.Flush();
                    sw.Close();
                }
                catch (Exception)
                {
                }

                Console.WriteLine(problemText.ToString());
                Console.WriteLine(descrText);
                return;
            }
            // Reached only when the dictionary is empty; no problems.txt is written or removed in
            // this case.
            Console.WriteLine("###<span style='font-size:xx-small;color:green;'>No problems V" + AppVersion + " - " + AppYear + "</span>###");
        }
    }
}
