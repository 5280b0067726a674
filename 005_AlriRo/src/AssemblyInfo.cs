using System.Runtime.CompilerServices;

// The tests reach the library's internal classes.
[assembly: InternalsVisibleTo("Security.Tests")]
