/*
 * Holds the configured list of user settings in one list instance that is never replaced. The
 * setter copies items into that existing list, so a reference taken from the getter earlier sees
 * later assignments. Null or empty assignments are ignored.
 */
using Prism.Mvvm;
using System.Collections.Generic;
using System.Linq;
using Thorlabs.Device.Plugin.Model;

namespace Thorlabs.Device.Plugin.Classes
{
    public class SA201B_Configuration : BindableBase
    {
        private AppGeneralSettings _appGeneralSettings = new AppGeneralSettings();

        public SA201B_Configuration()
        {
            _userSettings = new List<UserSetting_Model>();
        }
     
        public List<UserSetting_Model> UserSettings
        {
            get { return _userSettings; }
            set
            {
                // A null or empty list leaves the current contents in place, so clearing the list
                // through this setter is not possible.
                if (value != null)
                {
                    if (value.Count() > 0)
                    {
                        _userSettings.Clear();
                        // Items are copied by reference, not cloned. No PropertyChanged is raised
                        // for UserSettings.
                        foreach (var setting in value)
                        {
                            _userSettings.Add(setting);
                        }
                    }
                }
            }
        }
        private List<UserSetting_Model> _userSettings;

    }
}
