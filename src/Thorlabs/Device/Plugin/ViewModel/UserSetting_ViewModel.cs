/*
 * Wraps one UserSetting_Model for binding, holding a foreground brush for its entry and a
 * deletable flag, and offers a command that opens the context menu of the clicked image.
 * IsDeletable is derived from the model's IsAllocated only once, in the constructor.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Prism.Commands;
using Prism.Mvvm;
using Thorlabs.Device.Plugin.Model;

namespace Thorlabs.Device.Plugin.ViewModel
{
    public class UserSetting_ViewModel:BindableBase
    {
        #region Constructor

        public UserSetting_ViewModel(UserSetting_Model model)
        {
            this.Model = model;
            // Model must be assigned first, because check_deletable reads it. IsDeletable is not
            // recomputed if Model is replaced later or IsAllocated changes.
            this.IsDeletable = check_deletable();

        }

        #endregion

        #region Properties

        private UserSetting_Model _model;
        public UserSetting_Model Model
        {
            get
            { return _model; }
            set
            {
                if (_model == value)
                    return;
                SetProperty(ref _model, value);
            }
        }

        private bool _isDeletable;

        public bool IsDeletable
        {
            get
            { return _isDeletable; }
            set
            {
                if (_isDeletable == value)
                    return;
                SetProperty(ref _isDeletable, value);
            }
        }

        private SolidColorBrush _cb_Foreground;

        /// <summary>
        /// Foreground brush for the entry; the import command in MainContentViewModel sets it from
        /// application resources, and nothing in this class sets it.
        /// </summary>
        public SolidColorBrush CB_Foreground
        {
            get
            { return _cb_Foreground; }
            set
            {
                if (_cb_Foreground == value)
                    return;
                SetProperty(ref _cb_Foreground, value);
            }
        }

        #endregion Properties

        #region Private method

        /// <summary>
        /// Returns true exactly when the model is allocated; a null Model makes this throw.
        /// </summary>
        private bool check_deletable()
        {
            bool flag = true;
            if (!this.Model.IsAllocated)
                flag = false;
            return flag;
        }

        #endregion

        #region Command methods

        private ICommand _moreActionsCommand;

        public ICommand MoreActionsCommand
        {
            get
            {
                return _moreActionsCommand ?? (_moreActionsCommand =
                  new DelegateCommand<object>(param =>
                  {
                      more_actions(param);
                  }
                    )
                    );
            }
        }

        /// <summary>
        /// Opens the image's own context menu anchored to the image. The parameter must be an Image
        /// with a ContextMenu, since nothing here checks for null and no try/catch surrounds the
        /// call.
        /// </summary>
        private void more_actions(object parameter)
        {
            var target = parameter as Image;
            var contextMenu = target.ContextMenu;
            contextMenu.PlacementTarget = target;
            contextMenu.IsOpen = true;
        }

        #endregion Command methods

    }
}
