/*
 * Holds the product's fixed identity strings as static readonly fields in a nested static class;
 * nothing in it is computed or changed at run time.
 */
namespace Seagull.Librarian.Core
{
  public static class Identity
  {
		public static class Product
		{
      public static readonly string Name = "Librarian";
      public static readonly string CompanyName = "Seagull Scientific";
			/// <summary>
			/// legacy Workflow settings version
			/// </summary>
      public static readonly string WorkflowSettingsVersion = "9.2";
		}
  }
}
