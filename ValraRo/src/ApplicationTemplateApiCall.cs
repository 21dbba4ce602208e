/*
 * Specializes the AbApi call for this application. While handling the returned commands, it passes
 * each ChangeApiKeyTo element to its own handler before the base class handles the full list. It
 * also sends the application title with every call and ignores update-available notices.
 */
using System;
using System.Xml.Linq;
using AbSettings;
using AbApi;
namespace ValraRo {
    class ApplicationTemplateApiCall : AbApiCall {

        protected override void HandleCommands() {
            foreach (XElement xml in Commands) {
                if (xml.Name == "ChangeApiKeyTo") {
                    HandleElementChangeApiKeyTo(xml);
                }
            }
            // The local pass only picks out ChangeApiKeyTo, and every element, including those,
            // still reaches the base handling.
            base.HandleCommands();
        }


        protected virtual void HandleElementChangeApiKeyTo(XElement xml) {
            if (xml != null) {
                string key = xml.Value;
                if (!String.IsNullOrWhiteSpace(key)) {
                    G.log("Replacing key ");
                    G.log("Key replaced with ");
                }
            }
        }

        public override void AddDefaultCallParameters() {
            base.AddDefaultCallParameters();
            data.Add("strangeKey", G.S.ApplicationTitle);
        }

        protected override void HandleElementUpdateAvailableAt(XElement xml) {
            // no action required with update server
        }
    }
}
