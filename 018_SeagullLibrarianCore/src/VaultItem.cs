namespace Seagull.Librarian.Core
{
}
