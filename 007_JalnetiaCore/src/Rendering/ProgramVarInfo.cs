using System.Runtime.InteropServices;

namespace Jalnetia.Core.Rendering
{
    /// <summary>
    /// One active variable of a linked shader program, as the renderer reports it. Filled from
    /// native memory by PtrToStructure, so the field order and types must stay in step with the
    /// renderer: the name as an ANSI string, the GL type enum and the array size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ProgramVarInfo
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string name;
        public int type;
        public int size;
    }
}
