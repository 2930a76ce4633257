/*
 * Names three kinds of change, add, edit and delete, as string constants.
 */
namespace TellaVio.Web.Libs;

public class ChangeEvent
{
    public const string ADD = "Add";
    public const string EDIT = "Edit";
    public const string DELETE = "Delete";
}
