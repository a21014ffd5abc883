using System.Runtime.CompilerServices;

// The tests drive the settings and window wrappers, which are internal, as IEClient.Start does.
[assembly: InternalsVisibleTo("Tests")]
