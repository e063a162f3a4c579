// Stand-in for each embedded assembly of src/MainClass.cs but the script engine (utopiatHost,
// utopiatControl and the 20 standard libraries), outside code that can't be had here. It holds no
// types; build.sh compiles it once per name, each to <simple name>.dll.
using System.Reflection;

[assembly: AssemblyVersion("1.0.0.0")]
