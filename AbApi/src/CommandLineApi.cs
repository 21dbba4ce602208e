/*
 * If the command line contains -uninstall, counts an uninstall in the analytics and sends one API
 * call with an "uninstalling" flag on a pool thread. It waits up to 15 seconds for that call to
 * finish and then shuts the WPF application down. Any exception is returned rather than thrown,
 * and null means there was no error.
 */
using System;
using AbGui.Models;
using System.Windows;
using System.Collections.Generic;
using System.Threading;
using AlbeLix.Collections;

namespace AbApi
{
    public class CommandLineApi
    {
        public static Exception ExecuteCommandLineCommandsAndShutdownIfNecessary(string[] args)
        {
            return
                ExecuteCommandLineCommandsAndShutdownIfNecessary(
                    DictionaryHelper.CommandLineArgsToDictionary(args, new List<string>() { "-uninstall" }));
        }

        static Exception ExecuteCommandLineCommandsAndShutdownIfNecessary(Dictionary<string, string> commandLineArguments)
        {
            try
            {
                if (commandLineArguments.ContainsKey("-uninstall"))
                {
                    Analytics.IncrementOnce("UNINSTALLED", 1);
                    var waitingHandle = new ManualResetEvent(false);

                    var api = new AbApiCall();
                    api.SendAnalyticsWithoutTimeRestrictions = true;
                    api.ApiCallFinished += (sender, e) => waitingHandle.Set();
                    // With UI notifications off, the maintenance handler only logs text messages,
                    // unless the element carries a "hard" or "force" attribute.
                    api.UiNotifications = false;
                    api.data.Add("uninstalling", "true");
                    // The call runs on a pool thread, and this thread waits on the handle that
                    // ApiCallFinished sets.
                    ThreadPool.QueueUserWorkItem(state => api.Call(true)); // do not block
                    // If ApiCallFinished is never raised, the wait times out after 15000 ms and
                    // shutdown goes ahead anyway.
                    waitingHandle.WaitOne(15000);
                    Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                return ex;
            }
            return null;
        }
    }
}
