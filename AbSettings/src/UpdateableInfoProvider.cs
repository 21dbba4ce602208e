/*
 * Reads the version of the updateable info file that the API call downloads into
 * G.GetLocalAppDataPath(): the updateableInfoVersion attribute of its appcast.xml. With no file,
 * or no such attribute, the version is negative, and the API call sends none.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace AbSettings
{
    public class UpdateableInfoProvider
    {
        public const string InfoFileName = "appcast.xml";

        private static UpdateableInfoProvider _instance;

        public static UpdateableInfoProvider Instance
        {
            get { return _instance ?? (_instance = new UpdateableInfoProvider()); }
        }

        private UpdateableInfoProvider()
        {
            Update();
        }

        public int InfoVersion { get; private set; }

        /// <summary>
        /// Reads the info file again; a newer version found is handed on to G.Instance.UpdateableInfoVersion.
        /// </summary>
        public void Update()
        {
            InfoVersion = -1;
            try
            {
                var file = G.GetLocalAppDataPath() + InfoFileName;
                if (!File.Exists(file))
                {
                    return;
                }
                var attribute = XDocument.Load(file).Descendants().Attributes("updateableInfoVersion").FirstOrDefault();
                int version;
                if (attribute != null && int.TryParse(attribute.Value, out version))
                {
                    InfoVersion = version;
                    G.Instance.UpdateableInfoVersion = version;
                }
            }
            catch (Exception ex)
            {
                G.log(ex);
            }
        }
    }
}
