/*
 * String constants naming the add, edit and delete kinds of change.
 */
namespace TellaVio.Entities.Libs
{
    public class ChangeEvent
    {
        public const string ADD = "Add";
        public const string EDIT = "Edit";
        public const string DELETE = "Delete";
    }
}
