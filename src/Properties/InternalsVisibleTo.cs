// Lets the tests reach the plug-in's internal controls and helpers.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("pelrora.Tests")]
