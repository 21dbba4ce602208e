/*
 * Short ways to the program's texts (L) and its own settings (S), and the update check: an
 * ApplicationTemplateApiCall runs on a pool thread, marked as a manual check unless the start
 * runs it automatically.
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

        public static AbApi.AbApiCall CheckForUpdates(bool automatic)
        {
            var call = new ApplicationTemplateApiCall();
            if (!automatic)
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
            return call;
        }
    }
}
