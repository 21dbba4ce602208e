/*
 * Short ways to the program's texts (L) and its own settings (S), and the update check: an
 * ApplicationTemplateApiCall runs on a pool thread, marked as a manual check when the user asked
 * for it.
 */
using System;
using System.Threading;
using AbSettings;

namespace ValraRo
{
    public static class C
    {
        public static Language L
        {
            get { return Language.Instance; }
        }

        public static Properties.Settings S
        {
            get { return Properties.Settings.Default; }
        }

        public static void CheckForUpdates(bool manual)
        {
            var call = new ApplicationTemplateApiCall();
            if (manual)
            {
                call.IsManualUpdateCheck = true;
            }
            ThreadPool.QueueUserWorkItem(delegate
            {
                // A fault on a pool thread would end the program; it is logged instead.
                try
                {
                    call.Call();
                }
                catch (Exception ex)
                {
                    G.log(ex);
                }
            });
        }
    }
}
