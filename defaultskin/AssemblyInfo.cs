using System.Reflection;

// The images of the runtime's default trigger bar skin; the art is missing, so each is a blank
// placeholder.
[assembly: AssemblyTitle("Jalnetia.Core.DefaultSkin")]
[assembly: AssemblyDescription("Default trigger bar skin loaded by the Jalnetia runtime")]
