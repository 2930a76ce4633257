/*
 * Defines Add, Edit and Delete change-kind names as string constants.
 */
namespace TellaVio.Repository
{
    public class ChangeEvent
    {
        public const string ADD = "Add";
        public const string EDIT = "Edit";
        public const string DELETE = "Delete";
    }
}
