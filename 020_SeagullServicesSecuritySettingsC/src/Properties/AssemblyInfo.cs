using System.Runtime.CompilerServices;

// The tests drive the internal caching wrapper (SecuritySettingsIntermediate) directly.
[assembly: InternalsVisibleTo("Seagull.Services.SecuritySettings.Tests")]
