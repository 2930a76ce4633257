using System.Runtime.CompilerServices;

// The net48 tests (tests/Seagull.Librarian.Core.Tests) reach the data layer and the diagnostics.
[assembly: InternalsVisibleTo("Seagull.Librarian.Core.Tests")]
