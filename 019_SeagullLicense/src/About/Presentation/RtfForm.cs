using System.Collections;
using System.Data;
using System.Windows.Forms;
using Seagull.License.About.Library;

namespace Seagull.License.About.Presentation
{
    /// <summary>
    /// Base of the About and Splash forms: a logo above read-only rich text. SetProperty sets the form's
    /// own public properties by name (e.g. "Rtf", "Text", "LogoPath").
    /// </summary>
    public abstract class RtfForm : Form, IControllerForm
    {
        private readonly RichTextBox _text = new RichTextBox { ReadOnly = true, BorderStyle = BorderStyle.None, Dock = DockStyle.Fill };
        private readonly TransparentPictureBox _logo = new TransparentPictureBox { Dock = DockStyle.Top, Height = 80, SizeMode = PictureBoxSizeMode.Zoom };

        protected RtfForm(string logoPath)
        {
            Controls.Add(_text);
            Controls.Add(_logo);
            LogoPath = logoPath;
        }

        public string Rtf
        {
            get { return _text.Rtf; }
            set { _text.Rtf = value; }
        }

        public string LogoPath
        {
            get { return _logo.ImageLocation; }
            set { _logo.ImageLocation = value; }
        }

        public Form Form
        {
            get { return this; }
        }

        public void SetProperty(PropertyCollection propertyCollection)
        {
            foreach (DictionaryEntry entry in propertyCollection)
            {
                SetProperty((string)entry.Key, entry.Value);
            }
        }

        public void SetProperty(string name, object value)
        {
            var property = GetType().GetProperty(name);
            if (property != null && property.CanWrite)
            {
                property.SetValue(this, value, null);
            }
        }
    }
}
