using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace Seagull.Librarian
{
	/// <summary>
	/// The icon converter the dialogs use to turn icons into tool-bar images. The .NET Framework's
	/// IconConverter does this itself; Mono's converts icons only to strings and bytes, so the
	/// Icon to Image case is done here for both.
	/// </summary>
	internal class IconImageConverter : IconConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			Icon icon = value as Icon;
			if (icon != null && (destinationType == typeof(Image) || destinationType == typeof(Bitmap)))
			{
				return icon.ToBitmap();
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
