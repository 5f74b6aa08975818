using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Themes.Tests")]
