/*
 * Shows, retitles and hides one Android progress dialog, keeping at most one at a time in a field.
 * When the user cancels it, a CancelProgressMessage is published on the default PubSub hub and the
 * dialog is hidden and dropped, so the next visible call builds a new one.
 */
using System;
using Android.Content;
using Android.Widget;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Libs;
using PubSub;

namespace TellaVio.Handheld.Droid.Libs
{
    public class BindableProgress
    {
        Context _context;
        Android.App.ProgressDialog _dialog;

        public BindableProgress(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Visible with an open dialog only changes its title, ignoring the new context and
        /// cancelable flag; hidden with no open dialog does nothing.
        /// </summary>
        public void SetVisible(Context context, bool visible, bool cancelable, string visibleText = "Working...")
        {
            if (_dialog != null && visible == true)
            {
                _dialog.SetTitle(visibleText);
                return;
            }

            if (_dialog != null && visible == false)
            {
                _dialog.CancelEvent -= _dialog_CancelEvent;
                _dialog.Hide();
                _dialog = null;
                return;
            }

            if (_dialog == null && visible == true)
            {
                // A new dialog is built on the context passed to this call, not on the one given
                // to the constructor.
                _context = context;
                _dialog = new Android.App.ProgressDialog(_context);
                _dialog.SetTitle(visibleText);
                _dialog.SetCancelable(cancelable);
                _dialog.CancelEvent += _dialog_CancelEvent;
                _dialog.Show();
                return;
            }
        }

        private void _dialog_CancelEvent(object sender, EventArgs e)
        {
            Hub.Default.Publish<CancelProgressMessage>(new CancelProgressMessage());
            _dialog.Hide();
            _dialog = null;
        }
    }
}
