using System.Runtime.CompilerServices;

// The tests drive the dialogs' own (internal) forms.
[assembly: InternalsVisibleTo("Seagull.Librarian.Tests")]
