namespace Seagull.Librarian.LocationSetup
{
    /// <summary>
    /// One configurable location of an application. Values are kept in the relative form of
    /// LocationResolution («docs»\…); a setting without a user value uses its default.
    /// </summary>
    public class LocationSetting
    {
        private readonly LocationManager _manager;
        private string _userValue;

        public LocationSetting(LocationManager manager, string application, string name, string defaultValue)
        {
            _manager = manager;
            Application = application;
            Name = name;
            DefaultValue = defaultValue;
        }

        public string Application { get; private set; }

        public string Name { get; private set; }

        public string DefaultValue { get; private set; }

        /// <summary>
        /// The value the user chose; null or empty means the default is used.
        /// </summary>
        public string UserValue
        {
            get { return _userValue; }
            set { _userValue = string.IsNullOrEmpty(value) ? null : _manager.GetRelativePath(value); }
        }

        public bool IsUsingDefault
        {
            get { return _userValue == null; }
        }

        /// <summary>
        /// The value in force: the user's, else the default.
        /// </summary>
        public string Value
        {
            get { return _userValue ?? DefaultValue; }
        }

        public void ResetToDefault()
        {
            _userValue = null;
        }
    }
}
