/*
 * Maps a row of LibItemPreviews that holds a preview as raw bytes, keyed by PreviewID.
 */
namespace Seagull.Librarian.Core.DataAccess
{
	[VaultTable("LibItemPreviews")]
	internal class ItemPreviewEntity : GenericEntity<ItemPreviewEntity>
	{
		#region Class Fields

		/// <summary>
		/// There are no foreign keys, so Initialize only resets PreviewID to int.MinValue.
		/// </summary>
		private int _previewID;
		[VaultPrimaryKey]
		public int PreviewID
		{
			get { return _previewID; }
			set { _previewID = value; }
		}

		private byte[] _data;
		public byte[] Data
		{
			get { return _data; }
			set { _data = value; }
		}
		#endregion

		public class Field
		{
			#region Constants
			public const string PreviewID = "PreviewID";
			public const string Data = "Data";
			#endregion
		}
	}
}
