using System;
using System.Windows.Forms;

namespace Seagull.Framework.Controls
{
    /// <summary>
    /// Seagull-specific implementation of the Form class.
    /// The change is that the Text property is ignored and changes to it are stored but not displayed, because Windows will display the form title using the system font.
    /// By ignoring the form title, it enables us to render the title ourselves using the proper font and thus display it correctly in multilingual environments.
    /// </summary>
    public class FrameworkForm : Form
    {
        /// <summary>
        /// Delegeate that FrameworkForm is configured with to create a ParentWindowTrackingNotifier.
        /// </summary>
        /// <remarks>
        /// This shouldn't be necessary, but is used to help injected a Test helper to avoid dependencies directly on Windows APIs.
        /// </remarks>
        public delegate ParentWindowTrackingNotifier ParentWindowTrackingFactory();
        /// <summary>
        /// Configure FrameworkForm construction to create our standard tracker.
        /// </summary>
        static ParentWindowTrackingFactory _parentWindowTrackingFactory = new ParentWindowTrackingFactory(() => { return new ParentWindowTrackingNotifier(); });

        /// <summary>
        /// An object to track the parent of this form.
        /// </summary>
        /// <remarks>
        /// It would be nice to know our parent, but this isn't (yet) available through the FrameworkForm interface.
        /// </remarks>
        private ParentWindowTrackingNotifier _parentWindowTrackingNotifier = _parentWindowTrackingFactory();
        private Seagull.Framework.Utility.MultilingualFontChangeUtility _fontUtil;    // Font change utility object for both multilingual hook and title font change upon multilingual font detection
        /// <summary>
        /// This is the only copy of the title while the multilingual path is active, because
        /// base.Text then holds a single space.
        /// </summary>
        private String _savedFormTitle = String.Empty;  // This variable holds the form title - it's not displayed.

        public FrameworkForm()
        {
            // Created before InitializeComponent because both the Text setter and WndProc
            // dereference _fontUtil.
            _fontUtil = new Seagull.Framework.Utility.MultilingualFontChangeUtility(this);
            InitializeComponent();
        }

        /// <summary>
        /// Specifies if form is showing icon on title bar.
        /// </summary>
        public bool HasIconOnTitleBar
        {
            get;
            set;
        }

        /// <summary>
        /// We don't want our window using the default title font.  This'll fail
        /// for multilingual support.
        /// </summary>
        public override string Text
        {
            get
            {
                return base.Text;
            }

            set
            {
                // When the utility is valid, Windows gets only a space to draw and the real title
                // is kept for custom drawing. The getter then returns that space, not the value
                // that was set.
                if (_fontUtil.IsValid)
                {
                    base.Text = " ";   // space is to fit cross thread exception issue.
                    _savedFormTitle = value;
                }
                else // Windows XP platform uses base.Text directly which conforms Windows UI guideline
                    base.Text = value;
            }
        }

        /// <summary>
        /// Changing default constructor for ParentWindowTrackingNotifier.
        /// </summary>
        /// <param name="factory">Factory that creates the tracker for each new form.</param>
        /// <remarks>
        /// This shouldn't be necessary, but is used to help injected a Test helper to avoid dependencies directly on Windows APIs.
        /// </remarks>
        public static void SetParentWindowTrackerCtor(ParentWindowTrackingFactory factory)
        {
            // Affects only forms constructed after this call, because the field initializer runs
            // the factory once for each new form.
            _parentWindowTrackingFactory = factory;
        }

        /// <summary>
        /// Callback to process messages that are passed to currently active window.
        /// </summary>
        /// <param name="message">Current Windows message sent to window with the specified handle.</param>
        protected override void WndProc(ref Message message)
        {
            // Base processing comes first, so the custom title work runs after Windows has handled
            // the message.
            base.WndProc(ref message);

            if (_fontUtil.IsValid && !String.IsNullOrEmpty(_savedFormTitle))      // if on MLaaN environment
            {
                // When the utility reports it did not handle the message, the saved title is
                // pushed back through Text. The setter stores it again and shows only a space.
                if (!_fontUtil.WndProcChangeTitleFontForMultilingualPlatforms(message, this, _savedFormTitle, this.HasIconOnTitleBar))
                    Text = _savedFormTitle;
            }
        }

        /// <summary>
        /// This is a Windows Forms callback.
        /// It's the third event to our constructor in order and it passes us a handle to our own window.
        /// This method delegates the detail of actually finding the
        /// parent window through a Windows API to the ParentWindowTrackingNotifier.
        /// </summary>
        /// <remarks>
        /// This is documented as
        /// @"This method is called in response to the WM_CREATE message." but can be overridden with
        /// "When creating a derived class, you must call the base class implementation of OnHandleCreated
        /// so instances of the base class are properly prepared to receive messages."
        /// </remarks>
        protected override void OnHandleCreated(EventArgs e)
        {
            // The tracker is set before base.OnHandleCreated raises HandleCreated, so handlers of
            // that event already see it.
            _parentWindowTrackingNotifier.Set(this.Handle);
            base.OnHandleCreated(e);
        }

        /// <summary>
        /// This is a Windows Forms callback.
        /// It's the final event to our window.
        /// This method clears the ParentWindowTrackingNotifier.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Uses the same handle that was passed to Set, so the tracker can release its entry
            // for this form.
            _parentWindowTrackingNotifier.UnSet(this.Handle);
            base.OnFormClosed(e);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FrameworkForm
            // 
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.Name = "FrameworkForm";
            this.ResumeLayout(false);

        }
    }
}
