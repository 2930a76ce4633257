namespace TellaVio.RADS.Models
{
    /// <summary>
    /// The reader name kept between runs.
    /// </summary>
    public interface IResourceModel
    {
        string GetSavedReaderName();
        void SetSavedReaderName(string value);
    }
}
