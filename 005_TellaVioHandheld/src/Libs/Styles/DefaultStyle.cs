using Syncfusion.SfDataGrid.XForms;

namespace TellaVio.Handheld.Libs.Styles
{
    /// <summary>The style the app's data grids share.</summary>
    public class DefaultStyle : DataGridStyle
    {
    }
}
