/*
 * Handles save-profile and load-profile requests that arrive through the Prism event aggregator;
 * constructing an instance subscribes its two handlers. Each handler runs a file dialog, writes or
 * reads a DeviceProfileModel as XML, and reports the outcome. SaveProfile and LoadProfile return 0
 * for success, 1 for failure and -1 for a cancelled dialog. The handlers turn 0 into a localized
 * status message, 1 into a message box on the UI dispatcher, and -1 into an empty status. The last
 * folder used is kept under the "currentDirectory" key of the personalization config and offered
 * as the dialog's start folder.
 */
using CommonServiceLocator;
using Microsoft.Win32;
using Prism.Events;
using Thorlabs.Device.Plugin.Model;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Shared.Event;
using Thorlabs.Device.Shared;

namespace Thorlabs.Device.Plugin.EventHandler
{
    public class RibbonContentEventHandler
    {
        /// <summary>
        /// Both fields are static, so they are resolved once, on first use of the type, and shared
        /// by every instance; the service locator must already be able to supply an EventAggregator
        /// by then.
        /// </summary>
        static EventAggregator eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();
        static PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();
        public RibbonContentEventHandler()
        {
            // Subscriptions are made per instance, and the string payload of either event is not
            // used by the handlers.
            eventAggregator.GetEvent<SaveProfileEvent>().Subscribe(OnSaveProfile);
            eventAggregator.GetEvent<LoadProfileEvent>().Subscribe(OnLoadProfile);
        }


        public void OnSaveProfile(string s)
        {
            DeviceProfileModel profile = new DeviceProfileModel();
            profile.ProductName = ThorlabsProduct.ProductName;
            // The saved profile always carries the fixed values 1 and 2 plus the product name from
            // ThorlabsProduct.
            profile.Parameter1 = 1;
            profile.Parameter2 = 2;

            int result = SaveProfile(profile);
            if(result == 0)
            {
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish(localizationService.GetLocalizationString(PluginLocalizationKey.SaveProfileSucceeded));
            }
            else if(result == 1)
            {

                // Dispatcher.Invoke shows the message box on the UI thread and blocks the calling
                // thread until it runs, so this handler can be reached from a non-UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(localizationService.GetLocalizationString(PluginLocalizationKey.SaveProfileFailed));
                });
            }
            else
            {
                // Result -1 means the dialog was cancelled, and the status text is cleared.
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish("");
            }
      
        }

        private int SaveProfile(DeviceProfileModel profile)
        {
            string currentDirectory = GetCurrentDirectory();
            var writer = new XmlSerializer(typeof(DeviceProfileModel));

            SaveFileDialog sfd = new SaveFileDialog()
            {
                InitialDirectory = currentDirectory,
                Filter = "Xml files (*.xml)|*.xml;"
            };
            string directory = string.Empty;

            // ShowDialog returns a nullable bool, so both false and null count as a cancel.
            if (sfd.ShowDialog() != true)
            {
                return -1;
            }

            // The folder is the text before the last backslash; for example, "C:\Data\p.xml" gives
            // "C:\Data".
            directory = sfd.FileName.Substring(0, sfd.FileName.LastIndexOf('\\'));
            // Write permission is checked before the file is opened, so a folder that fails the
            // ACL check returns failure without a write attempt.
            if (!HasWritePrivilege(directory))
            {
                return 1;
            }

            // Opening the file is inside the try too, so a read-only or locked file is a failure.
            try
            {
                // FileMode.Create truncates an existing file, so choosing an existing file
                // overwrites it.
                using (var file = new FileStream(sfd.FileName, FileMode.Create))
                {
                    writer.Serialize(file, profile);
                }
            }
            catch (Exception)
            {
                return 1;
            }
            // The folder is stored only after a successful write, so a failed save keeps the
            // previous start folder.
            currentDirectory = sfd.FileName.Substring(0, sfd.FileName.LastIndexOf('\\'));
            SetCurrentDirectory(currentDirectory);
            return 0;
        }

        public void OnLoadProfile(string s)
        {
            DeviceProfileModel profile;
            int result = LoadProfile(out profile);

            if(result == 0)
            {
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish(localizationService.GetLocalizationString(PluginLocalizationKey.LoadProfileSucceeded));
            }
            else if(result == 1)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(localizationService.GetLocalizationString(PluginLocalizationKey.LoadProfileFailed));
                });
            }
            else
            {
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish("");
            }
        }
        private int LoadProfile(out DeviceProfileModel profile)
        {
            string currentDirectory = GetCurrentDirectory();
            var serializer = new XmlSerializer(typeof(DeviceProfileModel));

            OpenFileDialog ofd = new OpenFileDialog()
            {
                InitialDirectory = currentDirectory,
                Filter = "Xml files (*.xml)|*.xml;"
            };
            // Anything other than true counts as a cancel. The out parameter is set to null
            // because it must be assigned on every path.
            if (!ofd.ShowDialog().Value)
            {
                profile = null;
                return -1;
            }

            try
            {
                // The file is opened read-only with FileShare.Read, so opening fails if another
                // process holds the file open for writing.
                using (var file = new FileStream(ofd.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Any error opening or deserializing the file, such as a locked file, malformed
                    // XML or a wrong root type, is reported as failure 1.
                    profile = (DeviceProfileModel)serializer.Deserialize(file);
                }
            }
            catch (Exception)
            {
                profile = null;
                return 1;
            }

            // As with saving, the start folder is updated only after a successful read.
            currentDirectory = ofd.FileName.Substring(0, ofd.FileName.LastIndexOf('\\'));
            SetCurrentDirectory(currentDirectory);
            return 0;
        }

        /// <summary>
        /// Returns the stored folder only if it still exists and passes HasWritePrivilege;
        /// otherwise it falls back to the user's Personal (Documents) folder.
        /// </summary>
        private string GetCurrentDirectory()
        {
            string result;
            if (ThorlabsProduct.PersonalizationConfig.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                string directory = ThorlabsProduct.PersonalizationConfig.AppSettings.Settings["currentDirectory"].Value;

                result = HasWritePrivilege(directory) ? directory : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                result = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            return result;
        }

        /// <summary>
        /// Scans explicit and inherited ACL rules for any identity, not just the current user's. It
        /// returns true only when at least one rule carrying the full Write right allows access and
        /// none denies it.
        /// </summary>
        private bool HasWritePrivilege(string dirpath)
        {
            bool hasAllow = false;
            bool hasDeny = false;

            if (dirpath == null || !Directory.Exists(dirpath))
                return false;

            var dinfo = new DirectoryInfo(dirpath);
            var dsecurity = dinfo.GetAccessControl();
            if (dsecurity == null)
                return false;

            var rules = dsecurity.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier))
                .Cast<System.Security.AccessControl.FileSystemAccessRule>()
                .Where(rule => (rule.FileSystemRights & System.Security.AccessControl.FileSystemRights.Write) == System.Security.AccessControl.FileSystemRights.Write);

            foreach (var rule in rules)
            {
                switch (rule.AccessControlType)
                {
                    case System.Security.AccessControl.AccessControlType.Allow:
                        hasAllow = true;
                        break;
                    case System.Security.AccessControl.AccessControlType.Deny:
                        hasDeny = true;
                        break;
                }
            }

            // For example, one Allow-write rule for Users and one Deny-write rule for Guests gives
            // false.
            return hasAllow && !hasDeny;
        }

        /// <summary>
        /// Updates the key if it already exists or adds it, then saves only modified sections. A
        /// save error is ignored, so the caller still reports success.
        /// </summary>
        private void SetCurrentDirectory(string currentDirectory)
        {
            var config = ThorlabsProduct.PersonalizationConfig;

            if (config.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
                config.AppSettings.Settings["currentDirectory"].Value = currentDirectory;
            else
                config.AppSettings.Settings.Add("currentDirectory", currentDirectory);

            try
            {
                config.Save(System.Configuration.ConfigurationSaveMode.Modified);
            }
            catch (System.Exception)
            {
            }
        }
    }
}
