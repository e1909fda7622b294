using System.Runtime.CompilerServices;

// The tests (tests/Enterprise.Tests/Sincronizador) read Program's settings and call its update step.
[assembly: InternalsVisibleTo("Enterprise.Tests")]
