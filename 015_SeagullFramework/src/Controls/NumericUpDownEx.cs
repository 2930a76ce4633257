/*
 * Extends the numeric up-down control with a cancelable ValueChanging event, an optional empty
 * state and digit-only typing. Minimum and Maximum are kept in fields. The base control gets a
 * wider all-nines maximum sized to the digit count, so a typed value that is out of range is
 * pulled back by the overridden arrow buttons and when the control loses focus. OnKeyDown sets a
 * flag that the following OnKeyPress reads to drop non-digit characters, and OnTextChanged strips
 * any non-digit text that still arrives, such as pasted text.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Seagull.Framework.Controls
{
    [DefaultProperty("Value"), DefaultBindingProperty("Value")]
    public class NumericUpDownEx : NumericUpDown
    {
        #region Fields

        /// <summary>
        /// Raised before a value change is accepted; setting Cancel restores the last accepted
        /// value.
        /// </summary>
        public event CancelEventHandler ValueChanging;
        private bool m_NumberEntered;
        private decimal m_Maximum;
        private decimal m_Minimum;
        /// <summary>
        /// Last value that passed ValueChanging; starts at zero.
        /// </summary>
        private decimal m_lastValue;
        /// <summary>
        /// True while OnValueChanged is restoring m_lastValue, so the re-entrant call returns
        /// without raising ValueChanging again.
        /// </summary>
        private bool m_canceling;
        private TextBox m_TextBox;
        private IContainer components;
        #endregion

        #region Properties
        [Category("Data"), DefaultValue(false)]
        public bool AllowEmpty
        {
            get;
            set;
        }

        [Category("Data"), DefaultValue(100)]
        public new decimal Maximum
        {
            get
            {
                return m_Maximum;
            }
            set
            {
                m_Maximum = value;
                // Example: Maximum 100 gives "100", so MaxLength is 3 and base.Maximum becomes
                // 999. The base control accepts anything that fits in three digits, and UpButton
                // and OnLeave enforce the real limit of 100.
                m_TextBox.MaxLength = m_Maximum.ToString().Length;
                base.Maximum = Convert.ToDecimal(new string('9', m_TextBox.MaxLength));
            }
        }

        [Category("Data"), DefaultValue(0)]
        public new decimal Minimum
        {
            get
            {
                return m_Minimum;
            }
            set
            {
                m_Minimum = value;
                base.Minimum = m_Minimum;
            }
        }
        #endregion

        #region Methods

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(Text);
        }

        public void Empty()
        {
            // Does nothing unless AllowEmpty is set, so a control that disallows empty text keeps
            // its value.
            if (AllowEmpty && m_TextBox != null)
            {
                m_TextBox.Text = string.Empty;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
        #endregion

        #region Constructor

        public NumericUpDownEx()
        {
            // The second child control is taken as the edit box. This must run before Maximum is
            // assigned, because the Maximum setter writes m_TextBox.MaxLength.
            m_TextBox = (TextBox)Controls[1];
            Maximum = 100;
            InitializeComponent();
        }
        #endregion

        #region Overrides of NumericUpDown

        protected override void OnValueChanged(EventArgs e)
        {
            if (m_canceling)
            {
                return;
            }

            if (ValueChanging != null)
            {
                CancelEventArgs cancelEventArgs = new CancelEventArgs();
                ValueChanging(this, cancelEventArgs);
                // Returning here skips base.OnValueChanged, so ValueChanged subscribers see
                // neither the rejected value nor the restore.
                if (cancelEventArgs.Cancel)
                {
                    //  Looks like we got an invalid value, set it back to the last
                    //  proper value
                    m_canceling = true;
                    Value = m_lastValue;
                    m_canceling = false;
                    return;
                }
            }

            m_lastValue = Value;
            base.OnValueChanged(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // KeyDown comes before KeyPress for each keystroke, so this flag decides whether
            // OnKeyPress lets the character through.
            m_NumberEntered = true;

            // Control combinations such as copy and paste pass and return before base.OnKeyDown;
            // Shift and Alt combinations are blocked.
            if (e.Control)
            {
                m_NumberEntered = true;
                return;
            }
            else if (e.Shift || e.Alt)
            {
                m_NumberEntered = false;
                return;
            }
            else if (((e.KeyCode < Keys.D0) || (e.KeyCode > Keys.D9)) && ((e.KeyCode < Keys.NumPad0) || (e.KeyCode > Keys.NumPad9)))
            {
                // Backspace keeps the flag set so deletion still works.
                if (e.KeyCode != Keys.Back)
                {
                    m_NumberEntered = false;
                }
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (!m_NumberEntered)
            {
                e.Handled = true;
            }
            base.OnKeyPress(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {

            base.OnTextChanged(e);

            // Catches characters that got past the key filter, such as pasted text: "1a2" becomes
            // "12". Minus signs and decimal separators are stripped as well.
            if ((m_TextBox != null) && Regex.IsMatch(m_TextBox.Text, @"[^\d]"))
            {
                m_TextBox.Text = Regex.Replace(Text, @"[^\d]", "");
            }
        }

        public override void UpButton()
        {
            // Below the minimum the first press jumps to the minimum instead of stepping; at or
            // above the maximum the value snaps to the maximum.
            if (Value < m_Minimum)
            {
                Value = m_Minimum;
            }
            else if (Value < m_Maximum)
            {
                base.UpButton();
            }
            else
            {
                Value = m_Maximum;
            }
        }

        public override void DownButton()
        {
            // Mirror of UpButton: above the maximum the value snaps down to it, and at or below
            // the minimum it is set to the minimum.
            if (Value > m_Maximum)
            {
                Value = m_Maximum;
            }
            else if (Value > m_Minimum)
            {
                base.DownButton();
            }
            else
            {
                Value = m_Minimum;
            }
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);

            // With AllowEmpty false, blank text is filled with the minimum before clamping.
            if ((string.IsNullOrEmpty(Text)) && (!AllowEmpty))
            {
                Text = m_Minimum.ToString();
            }

            // Clamping is needed here because the base control only limits values to the all-nines
            // bound set in Maximum.
            if (Value < m_Minimum)
            {
                Value = m_Minimum;
            }
            else if (Value > m_Maximum)
            {
                Value = m_Maximum;
            }
        }
        #endregion    
    }
}
