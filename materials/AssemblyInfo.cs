using System.Reflection;

// The default materials that the runtime loads when it starts. It holds no materials yet: the
// runtime's scenes bring their own.
[assembly: AssemblyTitle("Jalnetia.Materials")]
[assembly: AssemblyDescription("Default materials loaded by the Jalnetia runtime")]
