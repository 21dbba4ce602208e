/*
 * Handles the API's reply to saved analytics. When success="true", it stores the send time in
 * settings and tells the analytics model. Any other value, or a missing or unparsable attribute,
 * moves the next analytics attempt one hour ahead and logs the element text.
 */
using System;
using System.Xml.Linq;
using AbGui;
using AbGui.Controls.NotifyIcon;
using AbSettings;
using AbApi;

namespace AbApi.Handlers
{
    public class DefaultApiAnalyticsSavedHandler
    {
        public virtual void HandleAnalyticsSaved(object sender, XElement xml)
        {
            var msg = xml.Value;
            
            try
            {
                string successValue = xml.Attribute("success").Value;
                // Boolean.Parse accepts "true" or "false" in any letter case. Any other value
                // throws, and so does a missing attribute, because Value is read on null; both
                // cases end in the catch below.
                var success = Boolean.Parse(successValue);

                if (success)
                {
                    G.Store.Set("SettingKey_LAST_A_SENT_DATETIME", DateTime.Now);

	                AbGui.Models.Analytics.AnalyticsSentSucessfully();
                }
                else
                {
                    AbApiCall.NextAnalyticsOnCallFineDateTime = DateTime.Now.AddHours(1); // 1 hour

                    if (!string.IsNullOrWhiteSpace(msg))
                        G.log(msg);
                }
                
            }
            catch (Exception ex)
            {
                AbApiCall.NextAnalyticsOnCallFineDateTime = DateTime.Now.AddHours(1);// 1 hour
                G.log("Error updating alytics - "+ msg);
            }
        }
    }
}
