/*
 * Saves and loads a device profile as XML when the save-profile and load-profile events arrive,
 * and reports the outcome. Each handler calls a private worker that shows a file dialog, checks
 * the chosen folder where needed, serializes or deserializes DeviceProfileModel, and returns 0 for
 * success, 1 for failure or -1 for a cancelled dialog. The handler then publishes a status
 * message, shows an error box, or publishes an empty status. The last folder used is kept in the
 * personalization configuration under "currentDirectory". It seeds each dialog and is written only
 * after a successful save or load.
 */
using CommonServiceLocator;
using Microsoft.Win32;
using Prism.Events;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Xml.Serialization;
using Thorlabs.Device.Plugin.Event;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shared.Common;

namespace Thorlabs.Device.Plugin.EventHandler
{
    public class RibbonContentEventHandler
    {
        /// <summary>
        /// Resolved from the service locator when the type is first used, so the locator must be
        /// configured before any instance is created; every instance shares it.
        /// </summary>
        private static EventAggregator eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();
        private static PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();

        /// <summary>
        /// Every instance constructed adds its own pair of subscriptions, so two live instances
        /// would each run a save or load for one event.
        /// </summary>
        public RibbonContentEventHandler()
        {
            eventAggregator.GetEvent<SaveProfileEvent>().Subscribe(OnSaveProfile);
            eventAggregator.GetEvent<LoadProfileEvent>().Subscribe(OnLoadProfile);
        }

        /// <summary>
        /// The saved profile holds the current product name and the fixed parameter values 1 and 2.
        /// </summary>
        public void OnSaveProfile(string s)
        {
            var deviceProfile = new DeviceProfileModel();
            deviceProfile.ProductName = ThorlabsProduct.ProductName;
            deviceProfile.Parameter1 = 1;
            deviceProfile.Parameter2 = 2;
            int result = SaveProfile(deviceProfile);
            if (result == 0)
            {
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish(localizationService.GetLocalizationString(PluginLocalziationKey.SaveProfileSucceeded));
            }
            else if (result == 1)
            {
                // By default Prism runs a subscriber on the publisher's thread, so the message box
                // is marshalled to the UI thread, and Invoke waits until it is dismissed.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(localizationService.GetLocalizationString(PluginLocalziationKey.SaveProfileFailed));
                });
            }
            else
            {
                // Result -1 means the dialog was cancelled, and an empty status string is
                // published.
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish("");
            }
        }

        /// <summary>
        /// Returns 0 after writing the file and remembering its folder, 1 when the folder is not
        /// writable or the write throws, and -1 when the dialog is closed without a choice.
        /// </summary>
        private int SaveProfile(DeviceProfileModel profile)
        {
            var currentDirectory = GetCurrentDirectory();
            XmlSerializer serializer = new XmlSerializer(typeof(DeviceProfileModel));
            SaveFileDialog dialog = new SaveFileDialog
            {
                InitialDirectory = currentDirectory,
                Filter = "Xml files (*.xml)|*.xml;"
            };

            string selPath = string.Empty;
            var r = dialog.ShowDialog();
            // ShowDialog returns a nullable bool, and both null and false count as a cancel.
            if (!r.HasValue || !r.Value)
            {
                return -1;
            }
            // Keeps the folder part of the chosen path, so C:\Data\run.xml gives C:\Data, and
            // checks write permission there before the file is touched.
            selPath = dialog.FileName.Substring(0, dialog.FileName.LastIndexOf('\\'));
            if (!HasWritePrivilege(selPath))
            {
                return 1;
            }

            try
            {
                // FileMode.Create overwrites an existing file of the same name, and any I/O or
                // serialization exception becomes result 1.
                using (FileStream stream = new FileStream(dialog.FileName, FileMode.Create))
                {
                    serializer.Serialize(stream, profile);
                }
            }
            catch (Exception)
            {
                return 1;
            }
            // The folder is remembered only after the file was written, so a failed save leaves
            // the stored directory unchanged.
            currentDirectory = dialog.FileName.Substring(0, dialog.FileName.LastIndexOf('\\'));
            SetCurrentDirectory(currentDirectory);

            return 0;
        }
        /// <summary>
        /// Uses the same result codes as OnSaveProfile: 0 publishes a success status, 1 shows an
        /// error box on the UI thread, and -1 publishes an empty status.
        /// </summary>
        public void OnLoadProfile(string s)
        {
            DeviceProfileModel profile;
            int result = LoadProfile(out profile);
            if (result == 0)
            {
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish(localizationService.GetLocalizationString(PluginLocalziationKey.LoadProfileSucceeded));
            }
            else if (result == 1)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(localizationService.GetLocalizationString(PluginLocalziationKey.LoadProfileFailed));
                });                
            }
            else
            {
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish("");
            }
        }
        /// <summary>
        /// Returns 0 with the deserialized profile, 1 with null when opening or deserializing
        /// throws, and -1 with null when the dialog is cancelled.
        /// </summary>
        private int LoadProfile(out DeviceProfileModel profile)
        {
            var currentDirectory = GetCurrentDirectory();
            XmlSerializer serializer = new XmlSerializer(typeof(DeviceProfileModel));
            OpenFileDialog dialog = new OpenFileDialog
            {
                InitialDirectory = currentDirectory,
                Filter = "Xml files (*.xml)|*.xml;"
            };
            if (!dialog.ShowDialog().Value)
            {
                profile = null;
                return -1;
            }

            try
            {
                // The file is opened read-only with read sharing, so a file that another process
                // holds open for reading can still be loaded.
                using (FileStream stream = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    profile = (DeviceProfileModel)serializer.Deserialize(stream);
                }
            }
            catch (Exception)
            {
                profile = null;
                return 1;
            }

            // As in SaveProfile, the folder is stored only after a successful read.
            currentDirectory = dialog.FileName.Substring(0, dialog.FileName.LastIndexOf('\\'));
            SetCurrentDirectory(currentDirectory);
            return 0;
        }
        /// <summary>
        /// Uses the stored folder only when the key exists and HasWritePrivilege accepts it.
        /// Otherwise it falls back to the user's Documents folder, so a deleted or locked folder
        /// never seeds the dialog.
        /// </summary>
        private string GetCurrentDirectory()
        {
            string currentDirectory;
            if (ThorlabsProduct.PersonalizationConfig.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                var temp = ThorlabsProduct.PersonalizationConfig.AppSettings.Settings["currentDirectory"].Value;

                if (HasWritePrivilege(temp))
                {
                    currentDirectory = temp;
                }
                else
                {
                    currentDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
            }
            else
            {
                currentDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            return currentDirectory;
        }
        /// <summary>
        /// True only when some ACL rule of the current user or one of the user's groups allows
        /// write and none of theirs denies it.
        /// </summary>
        private bool HasWritePrivilege(string dirpath)
        {
            bool writable = false;
            bool denied = false;

            // A null or missing path counts as not writable, which also sends GetCurrentDirectory
            // to its fallback.
            if (dirpath == null || !Directory.Exists(dirpath))
            {
                return false;
            }
            DirectoryInfo dirInfo = new DirectoryInfo(dirpath);
            DirectorySecurity dirAC = dirInfo.GetAccessControl();
            if (dirAC == null)
            {
                return false;
            }
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            // Both explicit and inherited rules are read, with identities given as SIDs, so they
            // compare directly with the user's SID and group SIDs.
            var acRules = dirAC.GetAccessRules(true, true, typeof(SecurityIdentifier)).Cast<FileSystemAccessRule>()
                .Where(rule => rule.IdentityReference.Equals(identity.User) || identity.Groups.Contains(rule.IdentityReference));
            // FileSystemRights.Write combines several write rights, and a rule counts only if it
            // grants all of them; a rule with just some of them is ignored.
            var writeacRules = acRules.Where(rule => (FileSystemRights.Write & rule.FileSystemRights) == FileSystemRights.Write);

            foreach (FileSystemAccessRule rule in writeacRules)
            {
                switch (rule.AccessControlType)
                {
                    case AccessControlType.Allow:
                        writable = true;
                        break;
                    case AccessControlType.Deny:
                        denied = true;
                        break;
                }
            }
            // Example: an allow rule for one of the user's groups plus a deny rule for the user
            // gives false, and a folder with no matching rule also gives false.
            return writable && !denied;
        }
        /// <summary>
        /// Updates or adds the "currentDirectory" key in the personalization configuration, then
        /// saves only the modified sections.
        /// </summary>
        private void SetCurrentDirectory(string currentDirectory)
        {
            Configuration config = ThorlabsProduct.PersonalizationConfig;
            if (config.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                config.AppSettings.Settings["currentDirectory"].Value = currentDirectory;
            }
            else 
            {
                config.AppSettings.Settings.Add("currentDirectory", currentDirectory);
            }

            // A failed save is swallowed: the caller still reports success, and the new folder is
            // kept only in the in-memory configuration.
            try
            {
                config.Save(ConfigurationSaveMode.Modified);
            }
            catch (Exception)
            {
            }        
        }
    }
}
