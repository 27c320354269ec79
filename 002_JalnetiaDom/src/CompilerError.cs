using System;
using System.IO;
using Jalnetia.Core;
using Jalnetia.Graphics;
using Jalnetia.Math;
using Jalnetia.Reflection;

using Jalnetia.Core.Reflection;


namespace Jalnetia.Dom
{
  /// <summary>
  /// Codes are zero or negative; zero alone means success.
  /// </summary>
  [Serializable]
  public enum CompilerError : int
  {
    // No error
    NoError = 0,

    // General errors
    Undefined = -1,

    // Resolution errors
    UnresolvableTypes = -12,
    /// <summary>
    /// Codes fall into bands by kind: resolution errors start at -10, file system at -30, lexical
    /// at -40, unsupported at -50, internal at -1000.
    /// </summary>
    UnresolvablePaths = -13,

    // File system errors
    FailedToCopyResource = -30,

    // (potential) Lexical errors
    InvalidIdentifier = -40,

    // Unsuppport errors
    NotSupported = -50,

    // Internal errors
    InternalCompilerError = -1000,      // internal, file a bug
    NotImplementedInternalCompilerError = -1001 // internal, file a bug, feature branch missing
  }
}
