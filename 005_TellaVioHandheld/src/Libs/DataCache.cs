/*
 * Caches lookup data for the asset screens and uses it to label and build SfDataGrid columns. The
 * cached data is the custom field definitions and the first application setting row, each loaded
 * from its repository on first use. SetAssetColumns drives the main path: it loads the custom
 * fields, then the display column list, which in turn loads the application setting whose
 * DateFormat the date columns read. It then inserts one grid column per configured Asset property,
 * labelled by GetHeaderText from a matching "asset.<column>" custom field or from the split
 * camel-case name. SetNameValues copies the flag, label, order and list choices of thirty fixed
 * slots (Text1–20, Date1–5, ListValue1–5) from the loaded custom fields into the public
 * properties.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using PubSub;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace TellaVio.Handheld.Libs
{
	public class DataCache
	{
		/// <summary>
		/// The three private caches are filled lazily by their Get methods; null means not loaded
		/// yet, or that the last load produced nothing, and nothing shown here clears a filled
		/// cache.
		/// </summary>
		private List<CustomField> customFields;
		private ApplicationSetting applicationSetting;
		private List<string> assetDisplayColumns;
		/// <summary>
		/// Capacity one, so only one holder at a time; GetCustomFields holds it only around the
		/// repository fetch, and because it is public, other code can wait on the same instance.
		/// </summary>
		public SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
		private readonly ICustomFieldRepository customFieldRepository;
		private readonly IApplicationSettingRepository applicationSettingRepository;

		/// <summary>
		/// Default labels are the slot names themselves, kept until SetNameValues finds a matching
		/// custom field.
		/// </summary>
		public string Text1DisplayValue { get; set; } = "Text1";

		public string Text2DisplayValue { get; set; } = "Text2";

		public string Text3DisplayValue { get; set; } = "Text3";

		public string Text4DisplayValue { get; set; } = "Text4";

		public string Text5DisplayValue { get; set; } = "Text5";

		public string Text6DisplayValue { get; set; } = "Text6";

		public string Text7DisplayValue { get; set; } = "Text7";

		public string Text8DisplayValue { get; set; } = "Text8";

		public string Text9DisplayValue { get; set; } = "Text9";

		public string Text10DisplayValue { get; set; } = "Text10";

		public string Text11DisplayValue { get; set; } = "Text11";

		public string Text12DisplayValue { get; set; } = "Text12";

		public string Text13DisplayValue { get; set; } = "Text13";

		public string Text14DisplayValue { get; set; } = "Text14";

		public string Text15DisplayValue { get; set; } = "Text15";

		public string Text16DisplayValue { get; set; } = "Text16";

		public string Text17DisplayValue { get; set; } = "Text17";

		public string Text18DisplayValue { get; set; } = "Text18";

		public string Text19DisplayValue { get; set; } = "Text19";

		public string Text20DisplayValue { get; set; } = "Text20";

		public string Date1DisplayValue { get; set; } = "Date1";

		public string Date2DisplayValue { get; set; } = "Date2";

		public string Date3DisplayValue { get; set; } = "Date3";

		public string Date4DisplayValue { get; set; } = "Date4";

		public string Date5DisplayValue { get; set; } = "Date5";

		public string ListValue1DisplayValue { get; set; } = "ListValue1";

		public string ListValue2DisplayValue { get; set; } = "ListValue2";

		public string ListValue3DisplayValue { get; set; } = "ListValue3";

		public string ListValue4DisplayValue { get; set; } = "ListValue4";

		public string ListValue5DisplayValue { get; set; } = "ListValue5";

		/// <summary>
		/// Default order follows declaration: Text slots 1–20, Date slots 21–25, ListValue slots
		/// 26–30.
		/// </summary>
		public int Text1DisplayIndex { get; set; } = 1;

		public int Text2DisplayIndex { get; set; } = 2;

		public int Text3DisplayIndex { get; set; } = 3;

		public int Text4DisplayIndex { get; set; } = 4;

		public int Text5DisplayIndex { get; set; } = 5;

		public int Text6DisplayIndex { get; set; } = 6;

		public int Text7DisplayIndex { get; set; } = 7;

		public int Text8DisplayIndex { get; set; } = 8;

		public int Text9DisplayIndex { get; set; } = 9;

		public int Text10DisplayIndex { get; set; } = 10;

		public int Text11DisplayIndex { get; set; } = 11;

		public int Text12DisplayIndex { get; set; } = 12;

		public int Text13DisplayIndex { get; set; } = 13;

		public int Text14DisplayIndex { get; set; } = 14;

		public int Text15DisplayIndex { get; set; } = 15;

		public int Text16DisplayIndex { get; set; } = 16;

		public int Text17DisplayIndex { get; set; } = 17;

		public int Text18DisplayIndex { get; set; } = 18;

		public int Text19DisplayIndex { get; set; } = 19;

		public int Text20DisplayIndex { get; set; } = 20;

		public int Date1DisplayIndex { get; set; } = 21;

		public int Date2DisplayIndex { get; set; } = 22;

		public int Date3DisplayIndex { get; set; } = 23;

		public int Date4DisplayIndex { get; set; } = 24;

		public int Date5DisplayIndex { get; set; } = 25;

		public int ListValue1DisplayIndex { get; set; } = 26;

		public int ListValue2DisplayIndex { get; set; } = 27;

		public int ListValue3DisplayIndex { get; set; } = 28;

		public int ListValue4DisplayIndex { get; set; } = 29;

		public int ListValue5DisplayIndex { get; set; } = 30;


		/// <summary>
		/// Choices start empty; SetNameValues replaces a list only when its custom field exists.
		/// </summary>
		public List<string> ListValue1Values { get; set; } = new List<string>();

		public List<string> ListValue2Values { get; set; } = new List<string>();

		public List<string> ListValue3Values { get; set; } = new List<string>();

		public List<string> ListValue4Values { get; set; } = new List<string>();

		public List<string> ListValue5Values { get; set; } = new List<string>();


		/// <summary>
		/// Only stores the repositories; nothing is fetched until a Get method is first called.
		/// </summary>
		public DataCache(ICustomFieldRepository customFieldRepository, IApplicationSettingRepository applicationSettingRepository)
		{
			this.customFieldRepository = customFieldRepository;
			this.applicationSettingRepository = applicationSettingRepository;
		}

		/// <summary>
		/// Gets a custom field by name
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private CustomField GetField(string name)
		{
			// Matches the whole name, ignoring case. Throws when the
			// custom fields have not been loaded yet.
			return customFields.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Retrieves all custom fields from the server storing in a private field for later use
		/// </summary>
		/// <returns></returns>
		public async Task<List<CustomField>> GetCustomFields()
		{
			// A null cache means either no load yet or a failed earlier fetch, so a failure is
			// retried on the next call.
			if (customFields == null)
			{
				try
				{
					await semaphore.WaitAsync();
					customFields = await customFieldRepository.GetAll();
				}
				catch (Exception e)
				{
					// The error is shown only once initial setup is complete; either way
					// customFields keeps its previous value, so the caller gets null.
					if (Settings.InitialSetupComplete)
						Hub.Default.Publish(new Messages.NotifyMessage($"Error getting custom fields:{e.Message}", true));
				}
				finally
				{
					// Released in finally so an exception from the repository does not leave the
					// semaphore held and block every later caller.
					semaphore.Release();
				}
			}

			return customFields;
		}

		/// <summary>
		/// Sets the dynamic columns for the asset table or adds them to an existing table
		/// </summary>
		/// <param name="dataGrid"></param>
		/// <param name="startIndex"></param>
		/// <returns></returns>
		public async Task<bool> SetAssetColumns(SfDataGrid dataGrid, int startIndex = 0, string bindingPrefix = "")
		{

			try
			{
				// A null grid returns false before anything is cleared or loaded.
				if (dataGrid == null)
					return false;

				// A start index of 0 rebuilds the grid with only the asset columns; any other
				// value keeps the existing columns and inserts the new ones from that position.
				if (startIndex == 0)
					dataGrid.Columns.Clear();

				var customFields = await GetCustomFields();
				// Null means the fetch failed; with startIndex 0 the grid has already been cleared
				// at this point.
				if (customFields == null)
				{
					return false;
				}

				// Also loads the application setting into the applicationSetting field, which the
				// date column below reads for DateFormat; if no setting row exists this call
				// throws and the outer catch reports it.
				var assetColumns = await GetAssetDisplayColumns();
				var properties = typeof(Asset).GetProperties();
				// Advances only when a column is actually inserted, so skipped names leave no gap:
				// with startIndex 2 and names A, B (no property), C, A goes to position 2 and C to
				// 3.
				var count = 0;
				for (int i = 0; i < assetColumns.Count; i++)
				{
					try
					{
						var assetColumn = assetColumns[i];
						// The header is taken from the configured name before the rename below, so
						// "RfidTag" is labelled "Rfid Tag" unless a custom field "asset.RfidTag"
						// supplies the text.
						var headerText = GetHeaderText(assetColumn, customFields);

						//Some columns have different binding names
						if (assetColumn == "RfidTag")
							assetColumn = "ShortRfid";

						// Case-sensitive match; GetAssetDisplayColumns only upper-cases the first
						// letter, so the rest of the configured name must match the property's
						// casing.
						var pr = properties.FirstOrDefault(p => p.Name == assetColumn);
						// With no matching property, type is null and the IsGenericType check
						// throws; the empty catch then skips that column without advancing count.
						var type = pr?.PropertyType;

						//Is Nullable, get underlying type
						if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
						{
							// Unwraps DateTimeOffset? so nullable date properties also get a date
							// column.
							type = type.GetGenericArguments()[0];
						}

						if (type == typeof(DateTimeOffset))
						{
							// The mapping name is the prefix plus the property name, e.g. prefix
							// "Asset." gives "Asset.SerialNumber".
							var c = new GridDateTimeColumn() { MappingName = bindingPrefix + assetColumn, HeaderText = headerText, Width = 125, Format = applicationSetting.DateFormat };
							dataGrid.Columns.Insert(count + startIndex, c);
						}
						else
						{
							var c = new GridTextColumn { MappingName = bindingPrefix + assetColumn, HeaderText = headerText, Width = 125 };
							dataGrid.Columns.Insert(count + startIndex, c);
						}
						count = count + 1;
					}
					catch (Exception)
					{

					}
				}

				// Returns true even when every configured column was skipped.
				return true;
			}
			catch (Exception e)
			{
				// Only failures outside the per-column try reach here, such as a missing
				// application setting.
				Hub.Default.Publish(new Messages.NotifyMessage($"Got error in setting custom asset columns:{e.Message}", false));
				return false;
			}
		}

		/// <summary>
		/// Returns the header text for a field, either from custom field
		/// or from splitting the camel case of the column name
		/// </summary>
		/// <example>
		/// SerialNumber := Serial Number
		/// </example>
		/// <param name="original"></param>
		/// <param name="customFields"></param>
		/// <returns></returns>
		public string GetHeaderText(string original, List<CustomField> customFields)
		{
			// Lookup is case-insensitive because both sides are lower-cased, so
			// "asset.SerialNumber" matches a field named "ASSET.serialnumber".
			var customFieldName = $"asset.{original}";
			var cf = customFields.FirstOrDefault(p => p.Name.ToLower() == customFieldName.ToLower());

			// A matching custom field's HandheldValue is used as is; camel-case splitting applies
			// only when none exists.
			if (cf != null)
				return cf.HandheldValue;

			var newText = new StringBuilder();
			for (int i = 0; i < original.Length; i++)
			{
				// A space goes only where an upper-case letter follows a non-upper-case one, so
				// runs of capitals stay together: "ShortRFID" becomes "Short RFID", and the first
				// character never gets a space.
				if (char.IsUpper(original[i]) && i > 0 && !char.IsUpper(original[i - 1]))
				{
					newText.Append(" ");
					newText.Append(original[i]);
				}
				else
					newText.Append(original[i]);
			}

			return newText.ToString();
		}

		public async Task<List<string>> GetAssetDisplayColumns()
		{
			// Built once, so later changes to the application setting are not reflected in this
			// list.
			if (assetDisplayColumns == null)
			{
				var appConfig = await GetApplicationSetting();
				// Splitting "serialNumber, text1,," gives ["serialNumber", "text1"].
				var cols = appConfig.AssetDisplayColumns.Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToList();
				var displayCols = new List<string>();
				// Upper-cases only the first letter to match Asset property names, e.g.
				// "serialNumber" becomes "SerialNumber".
				foreach (var col in cols)
				{
					// Entries are trimmed and empty ones, for example from "a,,b" or a trailing
					// comma, are dropped before this point.
					displayCols.Add($"{char.ToUpper(col[0])}{col.Substring(1)}");
				}

				assetDisplayColumns = displayCols;
			}

			return assetDisplayColumns;
		}

		public async Task<ApplicationSetting> GetApplicationSetting()
		{
			if (applicationSetting == null)
			{
				var settings = await applicationSettingRepository.GetAll();
				// Only the first row is used; an empty result caches null, so the next call
				// queries the repository again.
				applicationSetting = settings.Count > 0 ? settings[0] : null;
			}
			return applicationSetting;
		}

		/// <summary>
		/// Sets the custom field name values
		/// </summary>
		private void SetNameValues()
		{
			//Text1
			var field = GetField("asset.text1");
			// Every block below follows this pattern: a slot with no "asset.<slot>" custom field
			// keeps its current flag, label and index, and the method relies on GetCustomFields
			// having loaded the list first.
			if (field != null)
			{
				Text1Display = field.HandheldDisplay;
				Text1DisplayValue = field.HandheldValue;
				Text1DisplayIndex = field.HandheldDisplayIndex;
			}
			//Text2
			field = GetField("asset.text2");
			if (field != null)
			{
				Text2Display = field.HandheldDisplay;
				Text2DisplayValue = field.HandheldValue;
				Text2DisplayIndex = field.HandheldDisplayIndex;
			}
			//Text3
			field = GetField("asset.text3");
			if (field != null)
			{
				Text3Display = field.HandheldDisplay;
				Text3DisplayValue = field.HandheldValue;
				Text3DisplayIndex = field.HandheldDisplayIndex;
			}
			//Text4
			field = GetField("asset.text4");
			if (field != null)
			{
				Text4Display = field.HandheldDisplay;
				Text4DisplayValue = field.HandheldValue;
				Text4DisplayIndex = field.HandheldDisplayIndex;
			}

			//Text5
			field = GetField("asset.text5");
			if (field != null)
			{
				Text5Display = field.HandheldDisplay;
				Text5DisplayValue = field.HandheldValue;
				Text5DisplayIndex = field.HandheldDisplayIndex;
			}

			//Text6
			field = GetField("asset.text6");
			if (field != null)
			{
				Text6Display = field.HandheldDisplay;
				Text6DisplayValue = field.HandheldValue;
				Text6DisplayIndex = field.HandheldDisplayIndex;
			}
			//Text7
			field = GetField("asset.text7");
			if (field != null)
			{
				Text7Display = field.HandheldDisplay;
				Text7DisplayValue = field.HandheldValue;
				Text7DisplayIndex = field.HandheldDisplayIndex;
			}

			//Text8
			field = GetField("asset.text8");
			if (field != null)
			{
				Text8Display = field.HandheldDisplay;
				Text8DisplayValue = field.HandheldValue;
				Text8DisplayIndex = field.HandheldDisplayIndex;
			}
			//Text9
			field = GetField("asset.text9");
			if (field != null)
			{
				Text9Display = field.HandheldDisplay;
				Text9DisplayValue = field.HandheldValue;
				Text9DisplayIndex = field.HandheldDisplayIndex;
			}

			//Text10
			field = GetField("asset.text10");
			if (field != null)
			{
				Text10Display = field.HandheldDisplay;
				Text10DisplayValue = field.HandheldValue;
				Text10DisplayIndex = field.HandheldDisplayIndex;
			}

			//Text11
			field = GetField("asset.text11");
			if (field != null)
			{
				Text11Display = field.HandheldDisplay;
				Text11DisplayValue = field.HandheldValue;
				Text11DisplayIndex = field.HandheldDisplayIndex;
			}

			//Text12
			field = GetField("asset.text12");
			if (field != null)
			{
				Text12Display = field.HandheldDisplay;
				Text12DisplayValue = field.HandheldValue;
				Text12DisplayIndex = field.HandheldDisplayIndex;
			}

			//Text13
			field = GetField("asset.text13");
			if (field != null)
			{
				Text13Display = field.HandheldDisplay;
				Text13DisplayValue = field.HandheldValue;
				Text13DisplayIndex = field.HandheldDisplayIndex;
			}

			//Text14
			field = GetField("asset.text14");
			if (field != null)
			{
				Text14Display = field.HandheldDisplay;
				Text14DisplayValue = field.HandheldValue;
				Text14DisplayIndex = field.HandheldDisplayIndex;
			}

			//Text15
			field = GetField("asset.text15");
			if (field != null)
			{
				Text15Display = field.HandheldDisplay;
				Text15DisplayValue = field.HandheldValue;
				Text15DisplayIndex = field.HandheldDisplayIndex;
			}

			//Text16
			field = GetField("asset.text16");
			if (field != null)
			{
				Text16Display = field.HandheldDisplay;
				Text16DisplayValue = field.HandheldValue;
				Text16DisplayIndex = field.HandheldDisplayIndex;
			}

			//Text17
			field = GetField("asset.text17");
			if (field != null)
			{
				Text17Display = field.HandheldDisplay;
				Text17DisplayValue = field.HandheldValue;
				Text17DisplayIndex = field.HandheldDisplayIndex;
			}

			//Text18
			field = GetField("asset.text18");
			if (field != null)
			{
				Text18Display = field.HandheldDisplay;
				Text18DisplayValue = field.HandheldValue;
				Text18DisplayIndex = field.HandheldDisplayIndex;
			}

			//Text19
			field = GetField("asset.text19");
			if (field != null)
			{
				Text19Display = field.HandheldDisplay;
				Text19DisplayValue = field.HandheldValue;
				Text19DisplayIndex = field.HandheldDisplayIndex;
			}

			//Text20
			field = GetField("asset.text20");
			if (field != null)
			{
				Text20Display = field.HandheldDisplay;
				Text20DisplayValue = field.HandheldValue;
				Text20DisplayIndex = field.HandheldDisplayIndex;
			}

			//Date1
			field = GetField("asset.date1");
			if (field != null)
			{
				Date1Display = field.HandheldDisplay;
				Date1DisplayValue = field.HandheldValue;
				Date1DisplayIndex = field.HandheldDisplayIndex;
			}

			//Date2
			field = GetField("asset.date2");
			if (field != null)
			{
				Date2Display = field.HandheldDisplay;
				Date2DisplayValue = field.HandheldValue;
				Date2DisplayIndex = field.HandheldDisplayIndex;
			}

			//Date3
			field = GetField("asset.date3");
			if (field != null)
			{
				Date3Display = field.HandheldDisplay;
				Date3DisplayValue = field.HandheldValue;
				Date3DisplayIndex = field.HandheldDisplayIndex;
			}

			//Date4
			field = GetField("asset.date4");
			if (field != null)
			{
				Date4Display = field.HandheldDisplay;
				Date4DisplayValue = field.HandheldValue;
				Date4DisplayIndex = field.HandheldDisplayIndex;
			}

			//Date5
			field = GetField("asset.date5");
			if (field != null)
			{
				Date5Display = field.HandheldDisplay;
				Date5DisplayValue = field.HandheldValue;
				Date5DisplayIndex = field.HandheldDisplayIndex;
			}

			//ListValue1
			field = GetField("asset.listvalue1");
			if (field != null)
			{
				ListValue1Display = field.HandheldDisplay;
				ListValue1DisplayValue = field.HandheldValue;
				ListValue1DisplayIndex = field.HandheldDisplayIndex;
				// Choices are ordered by their DisplayIndex; a field with no CustomFieldValues
				// sets this property to null rather than keeping the empty default.
				this.ListValue1Values = field.CustomFieldValues?.OrderBy(p => p.DisplayIndex)?.Select(p => p.Value)?.ToList();
			}
			//ListValue2
			field = GetField("asset.listvalue2");
			if (field != null)
			{
				ListValue2Display = field.HandheldDisplay;
				ListValue2DisplayValue = field.HandheldValue;
				ListValue2DisplayIndex = field.HandheldDisplayIndex;
				this.ListValue2Values = field.CustomFieldValues?.OrderBy(p => p.DisplayIndex)?.Select(p => p.Value)?.ToList();
			}

			//ListValue3
			field = GetField("asset.listvalue3");
			if (field != null)
			{
				ListValue3Display = field.HandheldDisplay;
				ListValue3DisplayValue = field.HandheldValue;
				ListValue3DisplayIndex = field.HandheldDisplayIndex;
				this.ListValue3Values = field.CustomFieldValues?.OrderBy(p => p.DisplayIndex)?.Select(p => p.Value)?.ToList();
			}

			//ListValue4
			field = GetField("asset.listvalue4");
			if (field != null)
			{
				ListValue4Display = field.HandheldDisplay;
				ListValue4DisplayValue = field.HandheldValue;
				ListValue4DisplayIndex = field.HandheldDisplayIndex;
				this.ListValue4Values = field.CustomFieldValues?.OrderBy(p => p.DisplayIndex)?.Select(p => p.Value)?.ToList();
			}

			//ListValue5
			field = GetField("asset.listvalue5");
			if (field != null)
			{
				ListValue5Display = field.HandheldDisplay;
				ListValue5DisplayValue = field.HandheldValue;
				ListValue5DisplayIndex = field.HandheldDisplayIndex;
				this.ListValue5Values = field.CustomFieldValues?.OrderBy(p => p.DisplayIndex)?.Select(p => p.Value)?.ToList();
			}
		}

		/// <summary>
		/// The flags start false and are changed only by SetNameValues when the slot's custom field
		/// exists.
		/// </summary>
		public bool Text1Display { get; set; }

		public bool Text2Display { get; set; }

		public bool Text3Display { get; set; }

		public bool Text4Display { get; set; }

		public bool Text5Display { get; set; }

		public bool Text6Display { get; set; }

		public bool Text7Display { get; set; }

		public bool Text8Display { get; set; }

		public bool Text9Display { get; set; }

		public bool Text10Display { get; set; }

		public bool Text11Display { get; set; }

		public bool Text12Display { get; set; }

		public bool Text13Display { get; set; }

		public bool Text14Display { get; set; }

		public bool Text15Display { get; set; }

		public bool Text16Display { get; set; }

		public bool Text17Display { get; set; }

		public bool Text18Display { get; set; }

		public bool Text19Display { get; set; }

		public bool Text20Display { get; set; }

		public bool Date1Display { get; set; }

		public bool Date2Display { get; set; }

		public bool Date3Display { get; set; }

		public bool Date4Display { get; set; }

		public bool Date5Display { get; set; }

		public bool ListValue1Display { get; set; }

		public bool ListValue2Display { get; set; }

		public bool ListValue3Display { get; set; }

		public bool ListValue4Display { get; set; }

		public bool ListValue5Display { get; set; }

	}
}
