using System.Windows.Forms;

namespace Seagull.Librarian.LocationSetup
{
    /// <summary>
    /// A location setting as the setup dialog edits it: a choice or reset is held pending until
    /// the dialog commits it to the setting, or undone when the dialog is cancelled.
    /// </summary>
    public class SetupLocation
    {
        private readonly LocationSetup _setup;
        private bool _modified;
        private string _pendingValue;

        public SetupLocation(LocationSetup setup, LocationSetting setting, int settingId, string localizedName, ILocationStrategy strategy)
        {
            _setup = setup;
            Setting = setting;
            SettingId = settingId;
            LocalizedName = localizedName;
            Strategy = strategy;
        }

        public LocationSetting Setting { get; private set; }

        public int SettingId { get; private set; }

        public string LocalizedName { get; private set; }

        public ILocationStrategy Strategy { get; private set; }

        public LocationType LocationType
        {
            get { return Strategy.LocationType; }
        }

        public bool IsModified
        {
            get { return _modified; }
        }

        /// <summary>
        /// Whether the location is (or, pending, will be) on its default.
        /// </summary>
        public bool IsUsingDefault
        {
            get { return _modified ? _pendingValue == null : Setting.IsUsingDefault; }
        }

        /// <summary>
        /// The user value in force after a commit, in relative form; null on the default.
        /// </summary>
        public string CurrentUserValue
        {
            get { return _modified ? _pendingValue : Setting.UserValue; }
        }

        /// <summary>
        /// The full path the location has now, pending changes included.
        /// </summary>
        public string CurrentPath
        {
            get { return _setup.Manager.ResolveRelativePath(CurrentUserValue ?? Setting.DefaultValue); }
        }

        public bool Exists()
        {
            return Strategy.Exists(CurrentPath);
        }

        public void SetPendingValue(string value)
        {
            _pendingValue = string.IsNullOrEmpty(value) ? null : _setup.Manager.GetRelativePath(value);
            _modified = true;
        }

        public void ResetToDefault()
        {
            _pendingValue = null;
            _modified = true;
        }

        /// <summary>
        /// Lets the user choose a new location with the strategy's dialog; the choice becomes
        /// pending when the setup's Selecting handlers accept it.
        /// </summary>
        public bool Select(IWin32Window parent)
        {
            string newLocation;
            if (!Strategy.SelectLocation(CurrentPath, parent, out newLocation) || !_setup.ValidateSelection(this, newLocation))
            {
                return false;
            }

            SetPendingValue(newLocation);
            return true;
        }

        public void UndoSelection()
        {
            _modified = false;
            _pendingValue = null;
        }

        public void CommitSelection()
        {
            if (!_modified)
            {
                return;
            }

            if (_pendingValue == null)
            {
                Setting.ResetToDefault();
            }
            else
            {
                Setting.UserValue = _pendingValue;
            }

            UndoSelection();
        }
    }
}
