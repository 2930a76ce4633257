using System;
using Xamarin.Forms;

namespace TellaVio.Handheld.Libs
{
    /// <summary>
    /// A DatePicker whose value may be empty: NullableDate is null until a date is picked, and the
    /// picker shows no date while it is.
    /// </summary>
    public class NullableDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(NullableDatePicker), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((NullableDatePicker)b).Show((DateTime?)n));

        private readonly string dateFormat;

        public NullableDatePicker()
        {
            dateFormat = Format;
            Show(null);
            DateSelected += (s, e) => NullableDate = e.NewDate;
        }

        public DateTime? NullableDate
        {
            get => (DateTime?)GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }

        void Show(DateTime? date)
        {
            if (date.HasValue)
            {
                Date = date.Value;
                Format = dateFormat;
            }
            else
            {
                Format = " ";
            }
        }
    }
}
