/*
 * Two static strings that differ by nullness: _safe_true takes dummy_string, which is non-null,
 * and _safe_false is null.
 */
namespace msclr
{
    struct _detail_class
    {
        public struct dummy_struct
        {
            public readonly static string dummy_string = "";
        }
        public static string _safe_true = _detail_class.dummy_struct.dummy_string;
        public static string _safe_false = null;
    }
}
