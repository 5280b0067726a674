using System.Runtime.CompilerServices;

// The tests reach the library's internal classes; NordaLio signs through its key helpers.
[assembly: InternalsVisibleTo("Security.Tests")]
[assembly: InternalsVisibleTo("NordaLio")]
