/*
 * Turns a parsed document model into a compiled .NET assembly by building a CodeDom tree, emitting
 * C# source from it and running the C# compiler on that source. The public entry points are
 * CompileFromXmlFile and CompileFromDom(Document, ...). They resolve paths and types, then call
 * the protected CompileFromDom(), which builds one partial class per type definition (application,
 * composite node or resource) and hands the compile unit to CompileCodeDom. Application and
 * composite-node definitions pass through GenCodeFromSceneGraph and implementInterface, which
 * together emit node construction, property setting and remote-object forwarding. Resource files
 * are copied into a temporary collection that exists only while the protected CompileFromDom()
 * runs, and every call of that method rebuilds the compile unit and clears the resource list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Security.Policy;
using Jalnetia.Core;
using Jalnetia.Dom.Xml;
using Jalnetia.Dom.Properties;
using Microsoft.CSharp;
using System.Text;
using Jalnetia.Reflection;
using System.Text.RegularExpressions;
using log4net;
using System.Globalization;
using System.Configuration;

namespace Jalnetia.Dom
{

    #region Compiler class
    /// <summary>
    /// Compiler
    /// </summary>
    public class Compiler
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(
                MethodInfo.GetCurrentMethod().DeclaringType);
		
        /// <summary>
        /// A single provider instance is kept so that identifier checks and code generation during
        /// DOM translation use the same provider that later compiles the result.
        /// </summary>
        CSharpCodeProvider m_provider = new CSharpCodeProvider();
        /// <summary>
        /// Suffix for generated fallback type names. It is reset by ClearNodeVariables, so
        /// numbering restarts each time a scene graph is translated.
        /// </summary>
        int m_nonameCounter = 0;
        /// <summary>
        /// Output path for the compiled assembly. CompileFromDom(Document, ...) sets it before
        /// compiling, and CompileCodeDom passes it to CompilerParameters.OutputAssembly.
        /// </summary>
        string m_assemblyFile = "";
        /// <summary>
        /// Names of resource files copied into the temporary working directory, each embedded with
        /// a -resource option. The list is cleared at the start of every CompileFromDom() run.
        /// </summary>
        List<string> m_resourceFiles = new List<string>();
        List<string> m_options = new List<string>();
        /// <summary>
        /// Output detail level. CompileCodeDom adds extra lines at levels 1, 2 and 5, and
        /// CompileFromXmlFile prints read exceptions above 3.
        /// </summary>
        int m_verbose = 0;
        bool m_outputCodeToStd = false;
        bool m_debug = false;
        bool m_optimize = false;
        List<string> m_assemblyReferences = new List<string>();
        List<string> m_assemblySearchPaths = new List<string>();
        List<string> m_codeBehindFiles = new List<string>();
        string m_outCodeFile = "";
        string m_domBaseDir = "";
        /// <summary>
        /// Document currently being compiled. GenCodeFromSceneGraph and setAssemblyAttributes read
        /// it, so it must be assigned before the protected CompileFromDom() runs.
        /// </summary>
        Document m_domRoot = null;
        /// <summary>
        /// CodeDom tree for the current compilation. It is replaced on each CompileFromDom() call
        /// and read by GenerateCodeFromCodeDom.
        /// </summary>
        CodeCompileUnit m_compileUnit;
        static readonly ReadOnlyCollection<string> s_defaultAssemblyReferences;
        static readonly ReadOnlyCollection<string> s_defaultAssemblySearchPaths;
        /// <summary>
        /// Suffix counter for renamed resource copies. It is never reset, so suffixes keep rising
        /// across compilations done by one Compiler instance.
        /// </summary>
        int m_counter;
        /// <summary>
        /// Directory that resource files are copied into. The relative -resource options and the
        /// TempFileCollection created in CompileFromDom() both use ".", so the compiler finds the
        /// copies in the current directory.
        /// </summary>
        string m_tempWorkingDir = ".";
        /// <summary>
        /// Temporary files of the current compilation. It is non-null only between the start of
        /// CompileFromDom() and its finally block, so CreateResourceFile depends on being called
        /// inside that window.
        /// </summary>
        TempFileCollection m_tempFiles;

        /// <summary>
        /// Builds the shared default reference and search-path lists once per process. They are
        /// wrapped read-only so instances can copy them but cannot change them.
        /// </summary>
        static Compiler()
        {
            string[] defaultAssemblyReferences =
            {
                "Jalnetia.dll",
                "Jalnetia.Core.dll",
                "Jalnetia.Math.dll",
                "Jalnetia.Graphics.dll",
            };

            s_defaultAssemblyReferences = new ReadOnlyCollection<string>(defaultAssemblyReferences);

            // The default search path is the application's base directory, so the referenced
            // Jalnetia assemblies are found next to the running program.
            string[] defaultAssemblySearchPaths = { AppDomain.CurrentDomain.BaseDirectory };

            s_defaultAssemblySearchPaths = new ReadOnlyCollection<string>(defaultAssemblySearchPaths);
        }
        


        /// <summary>
        /// default constructor
        /// </summary>
        public Compiler()
        {
            // The defaults are copied into per-instance lists, so AddReference and
            // AddAssemblySearchPath extend only this compiler and leave the static collections
            // untouched.
            m_assemblyReferences.AddRange(s_defaultAssemblyReferences);
            m_assemblySearchPaths.AddRange(s_defaultAssemblySearchPaths);
        }

        /// <summary>
        /// CreateNewName
        /// </summary>
        /// <returns></returns>
        protected string CreateNewName()
        {
            // The counter is incremented before use, so the first name after a reset is "Noname1".
            m_nonameCounter++;
            return "Noname" + m_nonameCounter;
        }

        /// <summary>
        /// Verbose level
        /// </summary>
        public int Verbose
        {
            // Level 1 adds the compiler return code and assembly name, level 2 adds embedding and
            // path messages, level 5 lists temporary files, and above 3 CompileFromXmlFile echoes
            // read exceptions to the console.
            get
            {
                return m_verbose;
            }
            set
            {
                m_verbose = value;
            }
        }

        /// <summary>
        /// OutputCodeToStd
        /// </summary>
        public bool OutputCodeToStd
        {
            // When set, CompileCodeDom puts the generated C# into the result's output lines
            // instead of writing it anywhere itself. CompileFromXmlFile then prints those lines.
            get
            {
                return m_outputCodeToStd;
            }
            set
            {
                m_outputCodeToStd = value;
            }
        }
        
        /// <summary>
        /// Debug flag for temporary assembly
        /// </summary>
        public bool Debug
        {
            // Adds /debug to the compiler options. Debug information is requested in
            // CompilerParameters only when OutCodeFile is also set, because only then is the
            // generated code compiled from a file on disk.
            get
            {
                return m_debug;
            }
            set
            {
                m_debug = value;
            }
        }

        /// <summary>
        /// Optimize flag for temporary assembly
        /// </summary>
        public bool Optimize
        {
            // When set, CompileCodeDom adds /optimize to the compiler options.
            get
            {
                return m_optimize;
            }
            set
            {
                m_optimize = value;
            }
        }

        /// <summary>
        /// Add compiler options
        /// </summary>
        /// <param name="option"></param>
        public void AddOption(string option)
        {
            // Options are stored verbatim and placed first in the option string, ahead of
            // /optimize, /debug, /nologo, resources and library paths.
            m_options.Add(option);
        }

        /// <summary>
        /// Add a generic reference
        /// </summary>
        /// <param name="assembly"></param>
        public void AddReference(string assembly)
        {
            // Duplicates are detected by exact string comparison, so "Foo.dll" and "foo.dll" are
            // both kept.
            if (!m_assemblyReferences.Contains(assembly))
            {
                m_assemblyReferences.Add(assembly);
            }
        }

        /// <summary>
        /// Add an assembly search path.
        /// When resolving references, the compiler uses this to search for assemblies as well.
        /// </summary>
        /// <param name="path"></param>
        public void AddAssemblySearchPath(string path)
        {
            // The path is normalised with Path.GetFullPath before both the duplicate check and the
            // insert, so "lib" and "./lib" count as the same entry.
            if (!m_assemblySearchPaths.Contains(Path.GetFullPath(path)))
            {
                m_assemblySearchPaths.Add(Path.GetFullPath(path));
            }
        }
        
        /// <summary>
        /// DefaultAssemblyReferences
        /// </summary>
        public static ReadOnlyCollection<string> DefaultAssemblyReferences
        {
            get
            {
                return s_defaultAssemblyReferences;
            }
        }

        /// <summary>
        /// DefaultAssemblySearchPaths
        /// </summary>
        public static ReadOnlyCollection<string> DefaultAssemblySearchPaths
        {
            get
            {
                return s_defaultAssemblySearchPaths;
            }
        }

        /// <summary>
        /// CodeBehindFiles
        /// </summary>
        public List<string> CodeBehindFiles
        {
            get
            {
                // Each listed file is read in CompileCodeDom and compiled together with the
                // generated partial classes. This is where the code-behind members that
                // implementInterface skips are expected to come from.
                return m_codeBehindFiles;
            }
            set
            {
                m_codeBehindFiles = value;
            }
        }
        
        /// <summary>
        /// OutCodeFile
        /// </summary>
        public string OutCodeFile
        {
            get
            {
                // An empty string means compile from in-memory source strings. Any other value
                // makes CompileCodeDom write the generated code to this path and compile from
                // files instead.
                return m_outCodeFile;
            }
            set
            {
                m_outCodeFile = value;
            }
        }
        
        /// <summary>
        /// CreateUniqueResourceFileName
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <returns></returns>
        private string CreateUniqueResourceFileName(string sourceFile)
        {
            // The absolute source path is used only in the exception message.
            string srcAbsFile = MakeAbsolutePath(sourceFile);
            
            // The plain file name is used when no file of that name already exists in the working
            // directory.
            string retFile = sourceFile;

            string tempAbsFile = Path.Combine(m_tempWorkingDir, sourceFile);

            int iters = 0;

            // Each collision produces a new candidate of the form name_res_N.ext, with N taken
            // from the shared counter. Example: if "logo.png" exists and m_counter is 4, the next
            // candidate is "logo_res_4.png", and the counter moves to 5 whether or not that name
            // is free.
            while (File.Exists(tempAbsFile))
            {
                retFile =
                    Path.GetFileNameWithoutExtension(sourceFile) +
                    "_res_" +
                    m_counter +
                    Path.GetExtension(sourceFile);

                tempAbsFile = Path.Combine(m_tempWorkingDir, retFile);
                
                iters++;
                
                m_counter++;
                
                // iters reaches 101 on the 101st collision, so up to 100 renamed candidates are
                // tried before the internal exception is thrown.
                if (iters > 100)
                {
                    throw new InternalCompilerException(
                        string.Format(
                        "Reached 100 iterations when trying to create a unique temporary resource file, source resource file: {0}, target(temporary) resource file: {1}",
					        srcAbsFile, tempAbsFile));
                }
            }
            
            return retFile;
        }

        /// <summary>
        /// CreateResourceFile
        /// </summary>
        /// <param name="sourceFile"> The source resource file (.Xml) to copy. </param>
        /// <returns></returns>
        private string CreateResourceFile(string sourceFile)
        {
            // Only the file name is made unique. The directory part of sourceFile is dropped,
            // because every copy lands in the temporary working directory.
            string resFile = CreateUniqueResourceFileName(Path.GetFileName(sourceFile));
            
            string srcAbsFile = MakeAbsolutePath(sourceFile);
            
            string targetAbsFile = Path.Combine(m_tempWorkingDir, resFile);

            try
            {
                 // The overwrite flag is false. This matches the uniqueness search above, so an
                 // existing file is never replaced; a copy failure becomes a CompilerException
                 // carrying FailedToCopyResource.
                 System.IO.File.Copy(srcAbsFile, targetAbsFile, false);
            }
            catch (IOException e)
            {
                throw new CompilerException(string.Format("Failed to copy resource file from: {0} to: {1}", srcAbsFile, targetAbsFile),
                    CompilerError.FailedToCopyResource, e);
            }
            
            // Registered with keepFile set to false, so the finally block in CompileFromDom()
            // deletes the copy after compiling.
            m_tempFiles.AddFile(targetAbsFile, false); ;
            
            // The relative name is stored, not the absolute path. It becomes both the -resource
            // argument and the manifest resource name that the generated resource constructor
            // looks up.
            m_resourceFiles.Add(resFile);

            // Returns the name under which the resource is embedded, which may differ from the
            // original file name when a rename was needed.
            return resFile;
        }

        /// <summary>
        /// This is complicated because we only generate the partial class, below in the class' members we will add the code behind lines
        /// This way the compiler can figure out the class completion
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        private string GenerateCodeFromCodeDom(CodeDomProvider provider)
        {
            // Formatting options for the emitted source: C-style braces on their own lines, tab
            // indentation and no blank lines between members.
            CodeGeneratorOptions cdgo = new CodeGeneratorOptions();
            cdgo.BlankLinesBetweenMembers = false;
            cdgo.BracingStyle = "C";
            cdgo.IndentString = "\t";

            StringBuilder sbuilder = new StringBuilder();
            // The writer uses the invariant culture so that numeric literals in the generated
            // source do not depend on the machine's regional settings.
            StringWriter sw = new StringWriter(sbuilder, System.Globalization.CultureInfo.InvariantCulture);

            provider.GenerateCodeFromCompileUnit(
                this.m_compileUnit,
                sw,
                cdgo);

            sw.Close();

            return sbuilder.ToString();
        }

        /// <summary>
        /// RemoveTrailingDirectorySeparator
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static string RemoveTrailingDirectorySeparator(string path)
        {
            // Drops at most one trailing separator. For example "C:\libs\" becomes "C:\libs", and
            // "C:\libs\\" keeps one separator.
            string _path = path;
            if (_path.Length > 0)
            {
                char lastChar = _path[_path.Length - 1];

                // The result is wrapped in quotes for a -lib option. A trailing backslash right
                // before the closing quote would be read by command-line parsing as an escaped
                // quote.
                if (lastChar == Path.DirectorySeparatorChar ||
                    lastChar == Path.AltDirectorySeparatorChar)
                {
                    _path = _path.Remove(_path.Length - 1, 1);
                }
            }

            return _path;
        }


        /// <summary>
        /// CompileCodeDom
        /// </summary>
        private CompileResult CompileCodeDom()
        {
            // Stays NoError unless the compiler reports errors, in which case it becomes
            // Undefined. Exceptions thrown here are not caught in this method.
            CompilerError compileResult = CompilerError.NoError;

            System.Collections.Specialized.StringCollection retValues = new System.Collections.Specialized.StringCollection();

            CSharpCodeProvider provider = m_provider;

            List<string> sourceCodes = new List<string>();

            List<string> sourceFiles = new List<string>();

            // The generated code is always the first source. Code-behind files are appended after
            // it further down.
            sourceCodes.Add(GenerateCodeFromCodeDom(provider));

            if (OutputCodeToStd)
            {
                retValues.Add("C# Code:");
                retValues.Add(sourceCodes[0]);
                retValues.Add("-------");
            }

            // Writing the generated code to OutCodeFile also decides the compile mode below: with
            // a file, compilation uses file paths, so the generated code must be on disk first.
            if (OutCodeFile != "")
            {
                sourceFiles.Add(OutCodeFile);

                using (StreamWriter sw = new StreamWriter(OutCodeFile))
                {
                    sw.Write(sourceCodes[0]);
                }
            }

            // Provides compiler settings for the C# class library
            CompilerParameters compilerParams = new CompilerParameters();
            compilerParams.GenerateExecutable = false;
            compilerParams.OutputAssembly = m_assemblyFile;
            // Debug info is requested only for file-based compilation, where source lines can be
            // mapped to a real file.
            if (m_debug && OutCodeFile != "")
                compilerParams.IncludeDebugInformation = true;
            else
                compilerParams.IncludeDebugInformation = false;
            // These references are added unconditionally, before the per-instance list, which may
            // name the same Jalnetia assemblies again.
            compilerParams.ReferencedAssemblies.Add("System.dll");
            compilerParams.ReferencedAssemblies.Add("System.Drawing.dll");
            compilerParams.ReferencedAssemblies.Add("Jalnetia.dll");
            compilerParams.ReferencedAssemblies.Add("Jalnetia.Core.dll");
            compilerParams.ReferencedAssemblies.Add("Jalnetia.Math.dll");
            compilerParams.ReferencedAssemblies.Add("Jalnetia.Graphics.dll");

            foreach (string assemblyRef in m_assemblyReferences)
            {
                compilerParams.ReferencedAssemblies.Add(assemblyRef);
            }
            
            // The assembly is written to OutputAssembly on disk rather than only loaded into
            // memory.
            compilerParams.GenerateInMemory = false;

            // Sets the compiler warning level
            // 0-4, where 4 gives the maximum number of warnings
            compilerParams.WarningLevel = 3;

            // Set whether to treat all warnings as errors
            compilerParams.TreatWarningsAsErrors = false;

            // The compiler's own intermediate files go into the same collection as the copied
            // resources, so the finally block in CompileFromDom() removes them together.
            compilerParams.TempFiles = m_tempFiles;

            List<string> compilerOptions = new List<string>();
            compilerOptions.AddRange(m_options);

            if (m_optimize)
            {
                compilerOptions.Add("/optimize");
            }

            if (m_debug)
            {
                compilerOptions.Add("/debug");
            }
            
            // Options are built in a fixed order: user options, /optimize, /debug, /nologo, one
            // -resource per copied file, then -lib entries from DEVPATH and from the search paths.
            compilerOptions.Add("/nologo");

            foreach (string resourceFile in m_resourceFiles)
            {
                if (Verbose >= 2)
                {
                    retValues.Add("Embedding resource: " + resourceFile);
                }
                // Each resource is quoted so names with spaces survive. The file name is relative
                // and is resolved against the compiler's working directory, where
                // CreateResourceFile placed the copy.
                compilerOptions.Add("-resource:\"" + resourceFile + "\"");
            }

            // If the DEVPATH environment variable is set, its value is added as an extra library
            // directory before the configured search paths.
            string devPath = Environment.GetEnvironmentVariable("DEVPATH");
            if (devPath != null)
            {
                compilerOptions.Add("-lib:\"" + devPath + "\"");
            }

            foreach (string path in m_assemblySearchPaths)
            {
                string adjustedPath = RemoveTrailingDirectorySeparator(path);
                compilerOptions.Add("-lib:\"" + adjustedPath + "\"");
            }

            compilerParams.CompilerOptions = String.Join(" ", compilerOptions.ToArray());


            // Each code-behind file is read with encoding detection from its byte order mark. It
            // is added both as text and as a path, so it is included in whichever compile mode is
            // chosen below.
            foreach (string sourceFile in m_codeBehindFiles)
            {
                StreamReader sr = new StreamReader(sourceFile, true);
                string source = sr.ReadToEnd();
                sourceCodes.Add(source);
                sr.Close();
                sourceFiles.Add(sourceFile);
            }

            CompilerResults results;

            // In file mode, sourceFiles holds OutCodeFile followed by the code-behind paths. In
            // source mode, sourceCodes holds the generated text followed by the code-behind texts.
            if (OutCodeFile != "")
            {
                results = provider.CompileAssemblyFromFile(
                    compilerParams,
                    sourceFiles.ToArray()
                    );
            }
            else
            {
                results = provider.CompileAssemblyFromSource(
                    compilerParams, 
                    sourceCodes.ToArray());
            }

            // On errors, the raw compiler output is copied first, then each error with its index,
            // for example "0: file(12,5): error CS1002: ...". Every line is also logged.
            if (results.Errors.HasErrors)
            {
                log.Error("Jalnetia Compile Errors:");
                retValues.Add("Errors");
                for (int i = 0; i < results.Output.Count; i++)
                {
                    retValues.Add(results.Output[i]);
                    log.Error(results.Output[i]);
                }

                // Display compilation errors
                for (int i = 0; i < results.Errors.Count; i++)
                {
                    string err_str = i.ToString() + ": " + results.Errors[i].ToString();
                    retValues.Add(err_str);
                    log.Error(err_str);
                }

                compileResult = CompilerError.Undefined;
            }
            else
            {
                // The success messages depend on Verbose. At level 0 the returned output holds
                // only the generated-code block, and only when OutputCodeToStd is set.
                if (Verbose >= 2) retValues.Add("Compiled ok!");
                if (Verbose >= 1) retValues.Add("Compiler returned with result code: " + results.NativeCompilerReturnValue.ToString());
                if (Verbose >= 1)
                {
                    string assemblyDescription = 
                        Jalnetia.Reflection.Utils.GetAssemblyDisplayNameWithoutLoadingAssembly(results.PathToAssembly);
                    
                    retValues.Add("Generated assembly name: " + assemblyDescription);
                }
                if (Verbose >= 2)
                {
                    if (results.PathToAssembly == null)
                    {
                        retValues.Add("The assembly has been generated in memory.");
                    }
                    else
                    {
                        retValues.Add("Path to assembly: " + results.PathToAssembly);
                    }
                }
                // The temporary file list is only reported at level 5 or higher.
                if (Verbose >= 5)
                {
                    if (!results.TempFiles.KeepFiles)
                    {
                        retValues.Add("Temporary build files were deleted.");
                    }
                    else
                    {
                        retValues.Add("Temporary build files were not deleted.");

                        System.Collections.IEnumerator myEnum = results.TempFiles.GetEnumerator();

                        for (int i = 0; myEnum.MoveNext(); i++)
                        {

                            retValues.Add("TempFile " + i.ToString() + ": " + (string)myEnum.Current);

                        }
                    }
                }
            }

            // The result carries the error code together with every message collected above, in
            // the order they were added.
            return new CompileResult(compileResult, retValues);
        }

        #region compile from DOM
        
        /// <summary>
        /// GenCodeFromValue
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected CodeExpression GenCodeFromValue(object value)
        {
            // Primitive values are wrapped in a cast to their own type so the literal keeps its
            // width. For example a byte 3 is emitted as ((byte)(3)) instead of an int literal.
            if (value.GetType().IsPrimitive)
            {
                return new CodeCastExpression(
                    value.GetType(),
                    new CodePrimitiveExpression(value)
                    );
            }
            else if (value is string)
            {
                // Strings become quoted literals. The provider escapes the characters in them.
                return new CodePrimitiveExpression((string)value);
            }
            else if (value is Jalnetia.Math.Vector2)
            {
                Jalnetia.Math.Vector2 v2 = value as Jalnetia.Math.Vector2;
                // Vectors are rebuilt through their component constructors, with each component
                // emitted as a literal.
                return new CodeObjectCreateExpression(
                    typeof(Jalnetia.Math.Vector2),
                    new CodePrimitiveExpression(v2.X),
                    new CodePrimitiveExpression(v2.Y));
            }
            else if (value is Jalnetia.Math.Vector3)
            {
                Jalnetia.Math.Vector3 v3 = value as Jalnetia.Math.Vector3;
                return new CodeObjectCreateExpression(
                    typeof(Jalnetia.Math.Vector3),
                    new CodePrimitiveExpression(v3.X),
                    new CodePrimitiveExpression(v3.Y),
                    new CodePrimitiveExpression(v3.Z));
            }
            else if (value is Jalnetia.Math.Vector4)
            {
                Jalnetia.Math.Vector4 v4 = value as Jalnetia.Math.Vector4;
                return new CodeObjectCreateExpression(
                    typeof(Jalnetia.Math.Vector4),
                    new CodePrimitiveExpression(v4.X),
                    new CodePrimitiveExpression(v4.Y),
                    new CodePrimitiveExpression(v4.Z),
                    new CodePrimitiveExpression(v4.W));
            }
            else if (value is Jalnetia.Math.Rotation)
            {
                Jalnetia.Math.Rotation r = value as Jalnetia.Math.Rotation;
                // The rotation axis goes back through GenCodeFromValue, so it is emitted as a
                // nested vector construction.
                return new CodeObjectCreateExpression(
                    typeof(Jalnetia.Math.Rotation),
                    GenCodeFromValue(r.Axis),
                    new CodePrimitiveExpression(r.Angle));
            }
            else if (value is Jalnetia.Math.Transform)
            {
                Jalnetia.Math.Transform t = value as Jalnetia.Math.Transform;
                // A transform is rebuilt from five constructor arguments. The first four are
                // generated recursively and the mirrored flag is a literal.
                return new CodeObjectCreateExpression(
                    typeof(Jalnetia.Math.Transform),
                    GenCodeFromValue(t.Translation),
                    GenCodeFromValue(t.Rotation),
                    GenCodeFromValue(t.Scale),
                    GenCodeFromValue(t.ScaleOrientation),
                    new CodePrimitiveExpression(t.Mirrored));
            }
            else if (value is Jalnetia.Math.Matrix3)
            {
                // Matrix values emit a parameterless construction, so the generated code does not
                // carry the matrix elements.
                return new CodeObjectCreateExpression(typeof(Jalnetia.Math.Matrix3));
            }
            else if (value is Jalnetia.Math.Matrix4)
            {
                return new CodeObjectCreateExpression(typeof(Jalnetia.Math.Matrix4));
            }
            else if ((value.GetType()) == (typeof(Jalnetia.Graphics.ColorRGBA)))
            {
                // The color branches compare the runtime type exactly, so a subclass of a color
                // type does not match here and falls to the later branches.
                Jalnetia.Graphics.ColorRGBA c = value as Jalnetia.Graphics.ColorRGBA;
                return new CodeObjectCreateExpression(
                    typeof(Jalnetia.Graphics.ColorRGBA),
                    new CodePrimitiveExpression(c.Red),
                    new CodePrimitiveExpression(c.Green),
                    new CodePrimitiveExpression(c.Blue),
                    new CodePrimitiveExpression(c.Alpha));
            }
            else if ((value.GetType()) == (typeof(Jalnetia.Graphics.ColorRGB)))
            {
                Jalnetia.Graphics.ColorRGB c = value as Jalnetia.Graphics.ColorRGB;
                return new CodeObjectCreateExpression(
                    typeof(Jalnetia.Graphics.ColorRGB),
                    new CodePrimitiveExpression(c.Red),
                    new CodePrimitiveExpression(c.Green),
                    new CodePrimitiveExpression(c.Blue));
            }
            else if (value is Jalnetia.Core.Visuals.Uniform)
            {
                // A uniform is rebuilt from its name, a GLSLType enum member chosen by name, and
                // its value.
                Jalnetia.Core.Visuals.Uniform u = value as Jalnetia.Core.Visuals.Uniform;

                // The GLSL type is emitted as a member access such as GLSLType.Float, built from
                // the enum value's name, rather than as a numeric value.
                CodeExpression typeExpr =
                    new CodeFieldReferenceExpression(
                        new CodeTypeReferenceExpression(typeof(Jalnetia.Core.Visuals.GLSLType)),
                        u.GLSLType.ToString());

                CodeExpression valueExpr;
                // Array values become a new object[] whose elements each pass through
                // ObjectToExpr, so node and reference elements are emitted as Reference.Create
                // calls.
                if (u.Value is object[])
                {
                    object[] array = u.Value as object[];
                    CodeExpression[] exprs = new CodeExpression[array.Length];
                    for (int i = 0; i < array.Length; i++)
                    {
                        exprs[i] = ObjectToExpr(array[i]);
                    }
                    valueExpr = new CodeArrayCreateExpression(typeof(object), exprs);
                }
                else 
                {
                    valueExpr = ObjectToExpr(u.Value);
                }

                return
                    new CodeObjectCreateExpression(
                        typeof(Jalnetia.Core.Visuals.Uniform),
                        new CodePrimitiveExpression(u.Name),
                        typeExpr,
                        valueExpr);
            }
            else if (value is Jalnetia.Math.Rectangle)
            {
                // Rectangles are flattened into four scalar constructor arguments: position X and
                // Y followed by size X and Y.
                Jalnetia.Math.Rectangle r = value as Jalnetia.Math.Rectangle;
                return new CodeObjectCreateExpression(
                    typeof(Jalnetia.Math.Rectangle),
                    new CodePrimitiveExpression(r.Position.X),
                    new CodePrimitiveExpression(r.Position.Y),
                    new CodePrimitiveExpression(r.Size.X),
                    new CodePrimitiveExpression(r.Size.Y));
            }
            else if (value is ReferenceInstance)
            {
                // Reference instances become Reference.Create calls on the variable of the node
                // they target.
                ReferenceInstance r = value as ReferenceInstance;
                return ReferenceInstanceToReferenceExpr(r);
            }
            else if (value is TypeReference)
            {
                TypeReference t = value as TypeReference;
                return new CodeObjectCreateExpression(
                    typeof(TypeReference),
                    new CodePrimitiveExpression(t.TypeName));
            }
            else if (value.GetType().IsGenericType)
            {
                // Any generic type that reached this point is emitted as a null literal, so its
                // contents are not carried into the generated code.
                return new CodePrimitiveExpression(null);
            }
            else if (value.GetType().IsEnum)
            {
                // Enum values are emitted as a member access by name, for example Mode.Fast,
                // rather than as a number.
                return new CodeFieldReferenceExpression(
                    new CodeTypeReferenceExpression(value.GetType()),
                    value.ToString());
            }
            else
            {
                // Can we convert data to and from a string?
                try
                {
                    // Fallback for other types: if a TypeConverter can convert both to and from
                    // string, the value is stored as an invariant string and converted back when
                    // the generated code runs.
                    System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(value.GetType());
                    if (converter.CanConvertTo(typeof(string)) &&
                        converter.CanConvertFrom(typeof(string)))
                    {
                        string s = converter.ConvertToInvariantString(value);

                        // Emits a cast around
                        // TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString("...").
                        // This round-trips the value through the same converter used here.
                        return new CodeCastExpression(
                            value.GetType(),
                            new CodeMethodInvokeExpression(
                                new CodeMethodInvokeExpression(
                                    new CodeTypeReferenceExpression(typeof(System.ComponentModel.TypeDescriptor)),
                                    "GetConverter",
                                    new CodeTypeOfExpression(value.GetType())),
                                "ConvertFromInvariantString",
                                new CodePrimitiveExpression(s)));
                    }
                }
                catch (NotSupportedException)
                {
                    // Indicates that the converter cannot perform the type convertion.
                }

                CodeExpression convertExpr;

                // With no usable converter, the value is emitted as a call to the type's static
                // Parse. The generated code therefore compiles only if such a Parse overload
                // exists.
                if (value is IFormattable)
                {
                    string s = (value as IFormattable).ToString(null, CultureInfo.InvariantCulture);
                    
                    CodeExpression cc = new CodePropertyReferenceExpression(
                            new CodeTypeReferenceExpression(typeof(CultureInfo)),
                            "InvariantCulture");
                    
                    convertExpr = new CodeMethodInvokeExpression(
                            new CodeTypeReferenceExpression(value.GetType()),
                            "Parse",
                            new CodePrimitiveExpression(s),
                            cc);
                }
                else
                {
                    // Non-formattable values fall back to ToString and the single-argument Parse,
                    // so the output follows the culture in effect at compile time.
                    string s = value.ToString();
                    convertExpr = new CodeMethodInvokeExpression(
                            new CodeTypeReferenceExpression(value.GetType()),
                            "Parse",
                            new CodePrimitiveExpression(s));
                }

                return convertExpr;
            }
        }

        /// <summary>
        /// enum of property types 
        /// </summary>
        enum NodePropertyType
        {
            /// <summary>
            /// Unknown is never returned by GetPropertyType in this class. GenSetNodeProperties
            /// throws for it.
            /// </summary>
            Unknown,
            SimpleValue,
            ReferenceValue,
            SimpleProperty,
            SimpleListProperty,
            ReferenceProperty,
            ReferenceListProperty,
        }
        
        /// <summary>
        /// GetPropertyType
        /// </summary>
        /// <param name="ni"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private NodePropertyType GetPropertyType(NodeInstance ni, string propertyName)
        {
            // The node type is instantiated through its parameterless constructor, non-public ones
            // included, so its properties can be inspected. A new instance is built on every call,
            // once for each property examined.
            if (ni.TypeType != null)
            {
                // Call constructor with empty array
                Node node = (Node)ni.TypeType.InvokeMember(
                    null, BindingFlags.CreateInstance | BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, null, new object[0]);

                IProperty prop;

                try
                {
                    // Node-level properties are tried first. If the name is not one, a
                    // PropertyNotFoundNodeException moves the lookup on to the CLR property
                    // metadata below.
                    prop = node.GetPropertyByName(propertyName);

                    // ReferenceListProperty is tested before ReferenceProperty and IList, so a
                    // property matching several of these gets the most specific kind.
                    if (prop is ReferenceListProperty)
                    {
                        return NodePropertyType.ReferenceListProperty;
                    }
                    else if (prop is ReferenceProperty)
                    {
                        return NodePropertyType.ReferenceProperty;
                    }
                    else if (prop is IList)
                    {
                        return NodePropertyType.SimpleListProperty;
                    }
                    else
                    {
                        return NodePropertyType.SimpleProperty;
                    }
                }
                catch (PropertyNotFoundNodeException)
                {
                }

                // The second lookup goes through node property metadata. A property typed
                // Reference is a reference value, and any other type is a simple value.
                NodePropertyInfo info = node.GetPropertyInfoByName(propertyName, true);

                if (info != null)
                {
                    if (info.Member.PropertyType == typeof(Reference))
                    {
                        return NodePropertyType.ReferenceValue;
                    }
                    else
                    {
                        return NodePropertyType.SimpleValue;
                    }
                }
            }
            else
            {
                // A node instance whose type was not resolved to a CLR type cannot be inspected.
                // The NotImplementedException is turned into a compile result by CompileFromDom().
                throw new NotImplementedException("Can determine type for all types yet. Type = " + ni.GetTypeName());
            }

            // Reached only when neither lookup found the property name.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// NodeInstanceToReferenceExpr
        /// </summary>
        /// <param name="ni"></param>
        /// <returns></returns>
        private CodeExpression NodeInstanceToReferenceExpr(NodeInstance ni)
        {
            // Allocates or reuses the node's variable, so a reference to a node that has not been
            // declared yet still gets the name its later declaration will use.
            string varname = GetVariable(ni);

            // Emits Reference.Create(nK, ReferenceType.Visual, ReferenceType.Scene). This is the
            // reference form used for node instances that carry no explicit reference types.
            CodeExpression expr =
                    new CodeMethodInvokeExpression(
                        new CodeTypeReferenceExpression("Reference"),
                        "Create",
                        new CodeVariableReferenceExpression(varname),
                        new CodeFieldReferenceExpression(
                            new CodeTypeReferenceExpression("ReferenceType"),
                            "Visual"),
                        new CodeFieldReferenceExpression(
                            new CodeTypeReferenceExpression("ReferenceType"),
                            "Scene"));
            return expr;
        }

        /// <summary>
        /// ReferenceInstanceToReferenceExpr
        /// </summary>
        /// <param name="ri"></param>
        /// <returns></returns>
        private CodeExpression ReferenceInstanceToReferenceExpr(ReferenceInstance ri)
        {
            // The first argument is the target node's variable. The remaining arguments are one
            // ReferenceType member for each entry in the reference's type list.
            string varname = GetVariable(ri.TargetInstance);
            // One slot for the node variable plus one for each listed type. For example two types
            // give three arguments.
            CodeExpression[] param = new CodeExpression[ri.Type.Count + 1];
            param[0] = new CodeVariableReferenceExpression(varname);
            for (int i = 0; i < ri.Type.Count; ++i)
            {
                StringBuilder sb = new StringBuilder(ri.Type[i]);
                // The first letter is upper-cased to match the enum member names, so "scene"
                // becomes ReferenceType.Scene. Each entry must be non-empty because its first
                // character is read.
                sb[0] = Char.ToUpper(sb[0]);

                param[1 + i] =
                    new CodeFieldReferenceExpression(
                        new CodeTypeReferenceExpression("ReferenceType"),
                        sb.ToString());
            }

            CodeExpression expr =
                    new CodeMethodInvokeExpression(
                        new CodeTypeReferenceExpression("Reference"),
                        "Create",
                        param);
            return expr;
        }

        /// <summary>
        /// ObjectToExpr
        /// </summary>
        /// <param name="propValue"></param>
        /// <returns></returns>
        private CodeExpression ObjectToExpr(object propValue)
        {
            CodeExpression valueExpr;

            // Node instances and reference instances become Reference.Create calls. Every other
            // value goes through GenCodeFromValue.
            if (propValue is NodeInstance)
            {
                valueExpr = NodeInstanceToReferenceExpr(propValue as NodeInstance);
            }
            else if (propValue is ReferenceInstance)
            {
                ReferenceInstance ri = propValue as ReferenceInstance;
                valueExpr = ReferenceInstanceToReferenceExpr(ri);
            }
            else
            {
                valueExpr = GenCodeFromValue(propValue);
            }

            return valueExpr;
        }

        /// <summary>
        /// Maps each node instance to the number in its generated variable name. The map is
        /// replaced per scene graph by ClearNodeVariables; the counter is not reset there, so
        /// numbers keep rising across scene graphs compiled by one instance.
        /// </summary>
        private Dictionary<NodeInstance, int> m_nodeVariableIds;
        private int m_nodeVariableCounter;
        
        /// <summary>
        /// ClearNodeVariables
        /// </summary>
        private void ClearNodeVariables()
        {
            // A new dictionary is created rather than cleared, so identical node instances in
            // different scene graphs get separate variables.
            m_nodeVariableIds = new Dictionary<NodeInstance, int>();
            m_nonameCounter = 0;
        }
        /// <summary>
        /// GetVariable
        /// </summary>
        /// <param name="ni"></param>
        /// <returns></returns>
        private string GetVariable(NodeInstance ni)
        {
            // The first request for a node assigns the next number, and later requests return the
            // same name. Example: with the counter at 2, a new node gets "n3", and asking again
            // gives "n3".
            if (m_nodeVariableIds.ContainsKey(ni))
            {
                return "n" + m_nodeVariableIds[ni];
            }
            else
            {
                m_nodeVariableCounter++;
                m_nodeVariableIds.Add(ni, m_nodeVariableCounter);
                return "n" + m_nodeVariableCounter;
            }
        }

        /// <summary>
        /// GenSetNodeProperties
        /// </summary>
        /// <param name="statements"></param>
        /// <param name="n"></param>
        protected void GenSetNodeProperties(CodeStatementCollection statements, NodeInstance n)
        {
            // Emits the property-setting statements for one node. It runs after every node has
            // been declared, so values that refer to other nodes can use their variables.
            foreach (Property prop in n.Properties)
            {
                string propId = prop.Name;
                // The property kind is looked up per property from the node's CLR type, so list
                // and single-value properties get different statements.
                NodePropertyType nodeType = GetPropertyType(n, propId);
                PropertyValue propValue = prop.Value;
                bool isListType; 

                switch (nodeType)
                {
                    case NodePropertyType.SimpleValue:
                    case NodePropertyType.ReferenceValue:
                    case NodePropertyType.SimpleProperty:
                    case NodePropertyType.ReferenceProperty:
                        isListType = false;
                        break;
                    case NodePropertyType.SimpleListProperty:
                    case NodePropertyType.ReferenceListProperty:
                        isListType = true;
                        break;

                    default:
                        throw new Exception();
                }

                // Repeats the lookup done in GenNodeInstance and returns that node's existing
                // variable name.
                string varname = GetVariable(n);

                // List properties get one nK.Prop.Add(value) call per stored value, in the stored
                // order. An empty value list adds nothing.
                if (isListType)
                {
                    CodeFieldReferenceExpression ptr =
                       new CodeFieldReferenceExpression(
                       new CodeVariableReferenceExpression(varname),
                       propId);

                    for (int i = 0; i < propValue.Count; ++i)
                    {
                        object rawPropValue = propValue[i];
                        CodeExpression valueExpr = ObjectToExpr(rawPropValue);

                        CodeExpression methodInvoke =
                            new CodeMethodInvokeExpression(
                                ptr,
                                "Add",
                                valueExpr);

                        statements.Add(methodInvoke);
                    }
                }
                else
                {
                    // A single-valued property accepts zero or one value. With one it emits
                    // nK.SetPropertyByName("Prop", value); with none no statement is emitted; with
                    // more it fails.
                    if (propValue.Count > 1)
                    {
                        throw new CompilerException("More than one value for non list property");
                    }
                    else if (propValue.Count == 1)
                    {
                        object rawPropValue = propValue[0];
                        CodeExpression valueExpr = ObjectToExpr(rawPropValue);

                        CodeExpression methodInvoke =
                            new CodeMethodInvokeExpression(
                                new CodeVariableReferenceExpression(varname),
                                "SetPropertyByName",
                                new CodePrimitiveExpression(propId),
                                valueExpr);

                        statements.Add(methodInvoke);
                    }
                }
            }
        }
        
        /// <summary>
        /// GenNodeInstance
        /// </summary>
        /// <param name="statements"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        protected string GenNodeInstance(CodeStatementCollection statements, NodeInstance n)
        {
            // Allocates the variable through the same map later used for property values and
            // references, so every statement for this node uses one name.
            string varname = GetVariable(n);
            
            // Emits "T nK = new T();". The node type therefore needs an accessible parameterless
            // constructor in the generated code.
            CodeExpression newCreate =
                new CodeObjectCreateExpression(
                    n.GetTypeName(), new CodeExpression[0]);

            CodeStatement stat1 =
                new CodeVariableDeclarationStatement(
                    n.GetTypeName(), varname, newCreate);

            statements.Add(stat1);

            // set name

            CodeStatement stat2 =
                new CodeAssignStatement(
                    new CodeFieldReferenceExpression(
                        new CodeVariableReferenceExpression(varname), "Name"),
                    new CodePrimitiveExpression(n.DerrivedName));

            // The name is always assigned from DerrivedName. The Id is assigned only when it is
            // non-empty.
            statements.Add(stat2);

            // Set Id
            if (n.Id.Length > 0)
            {
                CodeStatement stat3 =
                    new CodeAssignStatement(
                        new CodeFieldReferenceExpression(
                            new CodeVariableReferenceExpression(varname), "Id"),
                        new CodePrimitiveExpression(n.Id));

                statements.Add(stat3);
            }

            // Add to scene graph.
            CodeExpression methodInvoke =
                new CodeMethodInvokeExpression(
                    new CodeFieldReferenceExpression(
                        new CodeThisReferenceExpression(),
                        "InnerScene"),
                    "AttachNode",
                    new CodeVariableReferenceExpression(varname));

            // Each node is attached to this.InnerScene as soon as it is created, before any
            // properties are set.
            statements.Add(methodInvoke);

            return varname;
        }

        /// <summary>
        /// GenCodeFromSceneGraph, generates a method called 'initializeSceneGraph' that initialize a given scene graph.
        /// </summary>
        /// <param name="sgi"></param>
        /// <param name="compositeNode">
        /// If true SceneGraphInstance belongs to a composite node, else 
        /// to an application.
        /// </param>
        protected CodeMemberMethod GenCodeFromSceneGraph(SceneGraphInstance sgi, bool compositeNode)
        {
            // Clear temporary node variable store.
            ClearNodeVariables();

            // The method is generated as protected and non-virtual. Constructors in
            // GenCodeFromCompDef and GenCodeFromAppDef call it by this name.
            CodeMemberMethod method = new CodeMemberMethod();
            method.Name = "initializeSceneGraph";
            method.Attributes = MemberAttributes.Family | MemberAttributes.Final;

            CodeFieldReferenceExpression mainScene =
                new CodeFieldReferenceExpression(
                    new CodeThisReferenceExpression(),
                    "InnerScene");


            // The array holds the document namespace first, followed by every using entry. With
            // two usings it has three elements.
            CodeExpression[] usingValues = new CodeExpression[m_domRoot.UsingList.Count + 1];

            // Add namespace itself
            usingValues[0] = new CodePrimitiveExpression(m_domRoot.Namespace);

            // Add using list
            for (int i = 0; i < m_domRoot.UsingList.Count; i++)
            {
                usingValues[i + 1] = new CodePrimitiveExpression(m_domRoot.UsingList[i]);
            }

            // Emits "string[] usingList = new string[] {...};" followed by
            // this.InnerScene.UsingAddRange(usingList), so the scene receives the same namespaces
            // that the generated code imports.
            CodeExpression usings = new CodeArrayCreateExpression("System.String", usingValues);
            CodeStatement usingStmt = new CodeVariableDeclarationStatement("System.String[]", "usingList", usings);
            method.Statements.Add(usingStmt);

            method.Statements.Add(
                new CodeMethodInvokeExpression(
                    mainScene,
                    "UsingAddRange",
                    new CodeVariableReferenceExpression("usingList")));

            // Every node is declared before any property is set. A property that refers to a node
            // appearing later in the list therefore still finds its variable.
            foreach (NodeInstance ni in sgi.Nodes)
            {
                GenNodeInstance(method.Statements, ni);
            }

            foreach (NodeInstance ni in sgi.Nodes)
            {
                GenSetNodeProperties(method.Statements, ni);
            }

            {
                CodeFieldReferenceExpression rootNodeExpr =
                    new CodeFieldReferenceExpression(
                        mainScene,
                        "Root"
                    );

                CodeFieldReferenceExpression rootChildrenExpr =
                    new CodeFieldReferenceExpression(
                        rootNodeExpr,
                        "Children"
                    );

                // The scene graph's root must have a Children property. Each child value becomes a
                // this.InnerScene.Root.Children.Add call, in order, after all node properties are
                // set.
                PropertyValue propValue = sgi.RootNode.Properties["Children"].Value;

                for (int i = 0; i < propValue.Count; ++i)
                {
                    object rawPropValue = propValue[i];
                    CodeExpression valueExpr = ObjectToExpr(rawPropValue);

                    CodeExpression methodInvoke =
                        new CodeMethodInvokeExpression(
                            rootChildrenExpr,
                            "Add",
                            valueExpr);

                    method.Statements.Add(methodInvoke);
                }

                return method;
            }

        }

        /// <summary>
        /// RemoteObjectMethodDeclaration
        /// </summary>
        /// <param name="returnType"></param>
        /// <param name="paramTypes"></param>
        /// <param name="paramNames"></param>
        /// <returns></returns>
        protected CodeStatement RemoteObjectMethodDeclaration(string returnType, string[] paramTypes, string[] paramNames)
        {
            // The first argument is the calling method's own name, taken at run time through
            // MethodBase.GetCurrentMethod().Name. The caller's parameters are then forwarded by
            // name.
            CodeExpression[] paramExpr = new CodeExpression[1 + paramNames.Length];
            paramExpr[0] =
                new CodePropertyReferenceExpression(
                    new CodeMethodInvokeExpression(
                        new CodeTypeReferenceExpression("System.Reflection.MethodBase"),
                        "GetCurrentMethod"),
                    "Name");
            for (int i = 0; i < paramNames.Length; ++i)
            {
                paramExpr[1 + i] = new CodeVariableReferenceExpression(paramNames[i]);
            }

            // A null target emits a bare Invoke(...), so the call binds to an Invoke member of the
            // generated class or its base.
            CodeMethodInvokeExpression invoke = new CodeMethodInvokeExpression(null, "Invoke", paramExpr);

            // An empty or "System.Void" return type produces a plain call. Any other type returns
            // the Invoke result cast to that type.
            if (returnType.Length == 0 || returnType == "System.Void")
            {
                return new CodeExpressionStatement(invoke);
            }
            else
            {
                return new CodeMethodReturnStatement(
                        new CodeCastExpression(
                            new CodeTypeReference(returnType),
                            invoke));
            }
        }
        
        /// <summary>
        /// RemoteObjectGetPropertyDeclaration
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        protected CodeStatement RemoteObjectGetPropertyDeclaration(CodeTypeReference type)
        {
            // Inside a property getter, GetCurrentMethod().Name gives the accessor name, such as
            // "get_Color". The remote side therefore receives the accessor name.
            return new CodeMethodReturnStatement(
                    new CodeCastExpression(
                        type,
                        new CodeMethodInvokeExpression(
                            null,
                            "Invoke",
                            new CodePropertyReferenceExpression(
                                new CodeMethodInvokeExpression(
                                    new CodeTypeReferenceExpression("System.Reflection.MethodBase"),
                                    "GetCurrentMethod"),
                                "Name"))));
        }

        /// <summary>
        /// RemoteObjectSetPropertyDeclaration
        /// </summary>
        /// <returns></returns>
        protected CodeExpression RemoteObjectSetPropertyDeclaration()
        {
            // Forwards the setter's accessor name, such as "set_Color", together with the assigned
            // value.
            return
                new CodeMethodInvokeExpression(
                    null,
                    "Invoke",
                    new CodePropertyReferenceExpression(
                        new CodeMethodInvokeExpression(
                            new CodeTypeReferenceExpression("System.Reflection.MethodBase"),
                            "GetCurrentMethod"),
                        "Name"),
                    new CodeVariableReferenceExpression("value"));
        }

        /// <summary>
        /// implementInterface, The method generates:
        /// 1) Properties and events for the designated interface type.
        /// 2) Place holders for code behind methods.
        /// 3) Remote object code for properties and methods.
        /// </summary>
        /// <param name="iDef"></param>
        /// <param name="memberColl"></param>
        /// <param name="roMemberColl"></param>
        /// <param name="ifMemberColl"></param>
        protected void implementInterface(
            InterfaceImplementation iDef,
            CodeTypeMemberCollection memberColl,
            CodeTypeMemberCollection roMemberColl,
            CodeTypeMemberCollection ifMemberColl)
        {
            // Methods
            for (int i = 0; i < iDef.Members.Count; ++i)
            {
                // Each member can produce up to three parts: the local implementation in
                // memberColl, a forwarding version in roMemberColl, and a declaration in
                // ifMemberColl. A null collection skips its part.
                TypeDeclaration member = iDef.Members[i];

                // Members with a bridge are rejected. The NotImplementedException is turned into a
                // compile result by CompileFromDom().
                if (member.Bridge != null)
                {
                    throw new NotImplementedException("Bridging not implemented");
                }
                else
                {
                    if (member is MethodTypeDeclaration)
                    {
                        MethodTypeDeclaration mDef = member as MethodTypeDeclaration;
                        // The parameter text is split on commas. For example "int a,string b"
                        // gives "int a" and "string b".
                        string[] parameterList = Regex.Split(mDef.Parameters, ",");

                        // Splitting an empty string yields one empty entry, so that case is
                        // treated as no parameters.
                        if (parameterList.Length == 1 && parameterList[0].Length == 0)
                        {
                            parameterList = new string[0];
                        }

                        string[] mTypes = new string[parameterList.Length];
                        string[] mNames = new string[parameterList.Length];

                        for (int j = 0; j < parameterList.Length; ++j)
                        {
                            // Each entry is split on whitespace, and its first two parts are taken
                            // as type and name. An entry with only one part throws when index 1 is
                            // read.
                            string[] splitmp = Regex.Split(parameterList[j], @"\s"); // split by whitespace
                            string ptype = splitmp[0];
                            string pname = splitmp[1];
                            // Despite the array names, mNames holds the type text and mTypes holds
                            // the parameter name. Every use below passes (mNames, mTypes), which
                            // matches the type-then-name order of
                            // CodeParameterDeclarationExpression and the paramTypes/paramNames
                            // order of RemoteObjectMethodDeclaration.
                            mNames[j] = ptype;
                            mTypes[j] = pname;
                        }

                        // A code-behind method gets no local body here. The remote and interface
                        // versions below are still generated for it.
                        bool isCode = (mDef.Code != null && mDef.Code.Behind);

                        // Code behind regular only have to have the method placeholder, because the code is implemented by the user
                        if (!isCode)
                        {
                            CodeMemberMethod method = new CodeMemberMethod();
                            method.Name = mDef.Name;
                            method.ReturnType = new CodeTypeReference(mDef.Type);
                            method.Attributes = MemberAttributes.Public;
                            
                            for (int j = 0; j < parameterList.Length; ++j)
                            {
                                method.Parameters.Add(new CodeParameterDeclarationExpression(mNames[j], mTypes[j]));
                            }

                            // Inline code is added as a single snippet statement. A method with no
                            // code gets an empty body, which compiles only for a void return type.
                            if (mDef.Code != null)
                            {
                                method.Statements.Add(new CodeSnippetExpression(mDef.Code.Code));
                            }

                            memberColl.Add(method);
                        }

                        // all interfaces are class (local) and remote hence we have remote action code for both local and remote interfaces
                        if (roMemberColl != null)
                        {
                            CodeMemberMethod roMethod = new CodeMemberMethod();
                            roMethod.Name = mDef.Name;
                            roMethod.ReturnType = new CodeTypeReference(mDef.Type);
                            roMethod.Attributes = MemberAttributes.Public;


                            for (int j = 0; j < mTypes.Length; ++j)
                            {
                                roMethod.Parameters.Add(new CodeParameterDeclarationExpression(mNames[j], mTypes[j]));
                            }

                            // The remote version forwards the call by name through Invoke instead
                            // of running the local body.
                            roMethod.Statements.Add(
                                RemoteObjectMethodDeclaration(mDef.Type, mNames, mTypes));

                            roMemberColl.Add(roMethod);
                        }

                        // only create the type decl. once, for the local decl.
                        if (ifMemberColl != null)
                        {
                            // Interface methods get no attributes, so the generator emits a plain
                            // interface member.
                            CodeMemberMethod ifMethod = new CodeMemberMethod();
                            ifMethod.Name = mDef.Name;
                            ifMethod.ReturnType = new CodeTypeReference(mDef.Type);
                            for (int j = 0; j < mTypes.Length; ++j)
                            {
                                ifMethod.Parameters.Add(new CodeParameterDeclarationExpression(mNames[j], mTypes[j]));
                            }
                            ifMemberColl.Add(ifMethod);
                        }
                    }
                    // Property.
                    else if (member is PropertyTypeDeclaration)
                    {
                        PropertyTypeDeclaration mDef = member as PropertyTypeDeclaration;

                        // A property whose code is marked as behind is left to the code-behind
                        // file. Only the remote and interface versions are generated for it.
                        if (mDef.Code == null || !mDef.Code.Behind)
                        {
                            // An accessor counts as custom when it is marked behind or has inline
                            // code. Such an accessor gets no generated field-based body.
                            bool isGetCode = mDef.GetCode != null && (mDef.GetCode.Behind || mDef.GetCode.Code != null);
                            bool isSetCode = mDef.SetCode != null && (mDef.SetCode.Behind || mDef.SetCode.Code != null);

                            // The backing field is named after the property, so a property "Color"
                            // uses "m_Color".
                            string fieldName = "m_" + mDef.Name;

                            // A backing field is needed when at least one accessor is generated
                            // here. When both accessors are custom, no field is emitted.
                            if (!isGetCode || !isSetCode)
                            {
                                CodeMemberField field = new CodeMemberField(mDef.Type, fieldName);

                                // The default value is emitted with ObjectToExpr as the field's
                                // initializer.
                                if (mDef.DefaultValue != null)
                                {
                                    field.InitExpression = ObjectToExpr(mDef.DefaultValue);
                                }

                                memberColl.Add(field);
                            }
                            
                            CodeMemberProperty property = new CodeMemberProperty();
                            property.Name = mDef.Name;
                            property.Type = new CodeTypeReference(mDef.Type);
                            property.Attributes = MemberAttributes.Public;

                            // The default getter returns the backing field.
                            if (!isGetCode)
                            {
                                property.GetStatements.Add(
                                    new CodeMethodReturnStatement(
                                        new CodeFieldReferenceExpression(
                                            new CodeThisReferenceExpression(),
                                            fieldName)));
                            }
                            else
                            {
                                // Inline getter code is inserted as a raw statement snippet.
                                // Getter code marked as behind adds nothing here.
                                if (mDef.GetCode != null && !mDef.GetCode.Behind && mDef.GetCode.Code != null)
                                {
                                    property.GetStatements.Add(new CodeSnippetStatement(mDef.GetCode.Code));
                                }
                            }

                            // The default setter assigns value to the field and then calls
                            // OnPropertyChanged with the property name. The field is therefore
                            // already updated when listeners run.
                            if (!isSetCode)
                            {
                                property.SetStatements.Add(
                                    new CodeAssignStatement(
                                        new CodeFieldReferenceExpression(
                                            new CodeThisReferenceExpression(),
                                            fieldName),
                                        new CodePropertySetValueReferenceExpression()));
                                property.SetStatements.Add(
                                    new CodeMethodInvokeExpression(
                                            new CodeThisReferenceExpression(),
                                            "OnPropertyChanged",
                                            new CodePrimitiveExpression(mDef.Name)));
                            }
                            else
                            {
                                if (mDef.SetCode != null && !mDef.SetCode.Behind && mDef.SetCode.Code != null)
                                {
                                    property.SetStatements.Add(new CodeSnippetStatement(mDef.SetCode.Code));
                                }
                            }

                            // The Jalnetia.Core.Property attribute is applied to both the local and
                            // the remote property.
                            property.CustomAttributes.Add(new CodeAttributeDeclaration("Jalnetia.Core.Property"));
                            memberColl.Add(property);
                        }
                        
                        // The remote property is generated even when the local property is left to
                        // code-behind.
                        if (roMemberColl != null)
                        {
                            CodeMemberProperty roProperty = new CodeMemberProperty();
                            roProperty.Name = mDef.Name;
                            roProperty.Type = new CodeTypeReference(mDef.Type);
                            roProperty.Attributes = MemberAttributes.Public;
                            roProperty.CustomAttributes.Add(new CodeAttributeDeclaration("Jalnetia.Core.Property"));

                            roProperty.GetStatements.Add(
                                RemoteObjectGetPropertyDeclaration(new CodeTypeReference(mDef.Type)));

                            // The forwarding getter and setter send the accessor name (and, for
                            // set, the value) through Invoke instead of using a field.
                            roProperty.SetStatements.Add(RemoteObjectSetPropertyDeclaration());

                            roMemberColl.Add(roProperty);
                        }

                        if (ifMemberColl != null)
                        {
                            CodeMemberProperty ifProperty = new CodeMemberProperty();
                            ifProperty.Name = mDef.Name;
                            ifProperty.Type = new CodeTypeReference(mDef.Type);
                            ifProperty.Attributes = MemberAttributes.Public;
                            // HasGet and HasSet are set explicitly because interface properties
                            // have no statements. Without them the declaration would have no
                            // accessors.
                            ifProperty.HasGet = true;
                            ifProperty.HasSet = true;

                            ifMemberColl.Add(ifProperty);
                        }
                    }
                    // Event
                    else if (member is EventTypeDeclaration)
                    {
                        EventTypeDeclaration mDef = member as EventTypeDeclaration;

                        // A code-behind event gets no local declaration. Its remote and interface
                        // forms are still generated.
                        bool isCode = (mDef.Code != null && mDef.Code.Behind);

                        string type;
                        string eventargs = "System.EventArgs";
                        CodeTypeReference eventRef;

                        // Create default event type, supports former definitions.
                        if (mDef.Type == null || mDef.Type == "")
                        {
                            // When no type is given, events default to EventHandler<EventArgs>.
                            type = "System.EventHandler<System.EventArgs>";
                            eventRef = new CodeTypeReference("System.EventHandler<System.EventArgs>");
                        }
                        else
                        {
                            type = mDef.Type;
                            eventRef = new CodeTypeReference(mDef.Type);
                        }

                        // A local event is a plain public field-like event of the chosen delegate
                        // type.
                        if (!isCode)
                        {
                            CodeMemberEvent _event = new CodeMemberEvent();
                            _event.Name = mDef.Name;
                            _event.Type = eventRef;
                            _event.Attributes = MemberAttributes.Public;
                            memberColl.Add(_event);
                        }

                        if (roMemberColl != null)
                        {
                            //this is the "public myevent"
                            CodeSnippetTypeMember _event = new CodeSnippetTypeMember(string.Format(
                                "\t\tpublic event {1} {0} \r\n\t\t{{ \r\n\t\t\tadd {{ \r\n\t\t\t\tif (m_{0}EventHandler == null) \r\n\t\t\t\t\tInvoke(System.Reflection.MethodBase.GetCurrentMethod().Name, \r\n\t\t\t\t\t\tnew {1}(this.{0}Receiver)); \r\n\t\t\t\tm_{0}EventHandler = ({1})System.Delegate.Combine(m_{0}EventHandler, value); \r\n\t\t\t}} \r\n\t\t\tremove {{ \r\n               m_{0}EventHandler = ({1})System.Delegate.Remove(m_{0}EventHandler, value); \r\n\t\t\t\t\tif (m_{0}EventHandler == null) \r\n\t\t\t\tInvoke(System.Reflection.MethodBase.GetCurrentMethod().Name, new {1}(this.{0}Receiver)); \r\n\t\t\t}} \r\n\t\t}}\r\n"
                                , mDef.Name, type));

                            // The snippet adds a remote event with custom add and remove
                            // accessors. Adding the first handler, or removing the last one, calls
                            // Invoke with the accessor name and a delegate to the XReceiver
                            // method, so the host sees one subscription however many local
                            // handlers are attached.
                            roMemberColl.Add(_event);

                            // the delegate that refers to us - it holds the methods we invoke, the private _event
                            CodeMemberField delegateField = new CodeMemberField(type, "m_" + mDef.Name + "EventHandler");

                            // Private delegate field holding the combined local handlers. The add
                            // and remove accessors in the snippet combine into it and remove from
                            // it.
                            delegateField.Attributes = MemberAttributes.Private;

                            roMemberColl.Add(delegateField);

                            // Local receiver, this method is called by the local JalneTia, it calls the overridable On<EventName> which in-term calls the delegate 'EventHandler'
                            CodeMemberMethod clThisEventMethod = new CodeMemberMethod();
                            // XReceiver takes (object sender, EventArgs e) and calls OnX(e). Its
                            // argument type is always System.EventArgs, whatever delegate type the
                            // event declares.
                            clThisEventMethod.Name = mDef.Name + "Receiver";
                            clThisEventMethod.ReturnType = new CodeTypeReference("System.Void");
                            clThisEventMethod.Parameters.Add(new CodeParameterDeclarationExpression("System.Object", "sender"));
                            clThisEventMethod.Parameters.Add(new CodeParameterDeclarationExpression(eventargs, "e"));
                            clThisEventMethod.Attributes = MemberAttributes.FamilyAndAssembly;
                            clThisEventMethod.Statements.Add(
                                    new CodeMethodInvokeExpression(
                                        new CodeMethodReferenceExpression(
                                            new CodeThisReferenceExpression(),
                                            "On" + mDef.Name
                                        ),
                                        new CodeVariableReferenceExpression("e")
                                    )
                                );

                            roMemberColl.Add(clThisEventMethod);

                            // OnX is protected. It copies the handler field into a local before
                            // the null check, so a handler removed between the check and the call
                            // cannot leave a null delegate to invoke. Each handler receives this
                            // remote object as the sender.
                            CodeMemberMethod roThisEventMethod = new CodeMemberMethod();
                            roThisEventMethod.Name = "On" + mDef.Name;
                            roThisEventMethod.ReturnType = new CodeTypeReference("System.Void");
                            roThisEventMethod.Parameters.Add(new CodeParameterDeclarationExpression(eventargs, "e"))
                                ;
                            roThisEventMethod.Attributes = MemberAttributes.Family | MemberAttributes.Overloaded;
                            CodeStatement declareStatement = new CodeVariableDeclarationStatement(
                                type, "handler", 
                                    new CodeFieldReferenceExpression(
                                        new CodeThisReferenceExpression(),
                                        "m_" + mDef.Name + "EventHandler"));
                            
                            roThisEventMethod.Statements.Add(declareStatement);

                            // Generates "if (handler != null) handler(this, e);".
                            CodeExpression condition = new CodeBinaryOperatorExpression(
                                new CodeVariableReferenceExpression("handler"), 
                                CodeBinaryOperatorType.IdentityInequality, 
                                new CodePrimitiveExpression(null));

                            CodeStatement invokeStatement = new CodeExpressionStatement(
                                new CodeDelegateInvokeExpression( 
                                    new CodeVariableReferenceExpression("handler"), 
                                    new CodeThisReferenceExpression(), 
                                    new CodeVariableReferenceExpression("e")));

                            roThisEventMethod.Statements.Add(
                                    new CodeConditionStatement(condition, invokeStatement));

                            roMemberColl.Add(roThisEventMethod);
                        }

                        if (ifMemberColl != null)
                        {
                            // Interface events are declared with the same delegate type as the
                            // local event.
                            CodeMemberEvent _event = new CodeMemberEvent();
                            _event.Name = mDef.Name;
                            _event.Type = eventRef;
                            _event.Attributes = MemberAttributes.Final;
                            ifMemberColl.Add(_event);
                        }
                    }
                    else
                    {
                        // Members other than methods, properties and events stop the compilation
                        // with a NotSupported result.
                        throw new NotSupportedException("Illegal interface type");
                    }
                }
            }
        }

        /// <summary>
        /// GenCodeFromCompDef
        /// </summary>
        /// <param name="cnd"></param>
        /// <returns></returns>
        protected CodeTypeDeclaration GenCodeFromCompDef(CompositeNodeDefinition cnd)
        {
            string cndName;

            // The class name always ends in "Node". For example "Box" becomes "BoxNode", and
            // "BoxNode" stays unchanged.
            if (cnd.Name.EndsWith("Node"))
                cndName = cnd.Name;
            else
                cndName = cnd.Name + "Node";

            // The suffixed name is checked against C# identifier rules before any code is
            // generated, so a bad name ends the compilation with InvalidIdentifier.
            if (!m_provider.IsValidIdentifier(cndName))
            {
                throw new CompilerException(
                    string.Format("CompositeNode name '{0}' is not valid identifer.", cndName),
                    CompilerError.InvalidIdentifier);
            }

            CodeTypeDeclaration classDecl = new CodeTypeDeclaration(cndName);

            if (classDecl.Name.Length == 0)
            {
                classDecl.Name = CreateNewName();
            }

            classDecl.IsClass = true;
            // The class is partial so that code-behind files can add members to the same type.
            classDecl.IsPartial = true;
            // Composite nodes build their contents through the InnerScene and InnerNode members of
            // the CompositeNode base type.
            classDecl.BaseTypes.Add("CompositeNode");

            /* void initializeSceneGraph ()  */
            CodeMemberMethod initSceneGraphMethod = GenCodeFromSceneGraph(cnd.SceneGraph, true);
            classDecl.Members.Add(initSceneGraphMethod);
            
            /* Constructor */
            CodeConstructor constructor = new CodeConstructor();

            constructor.Attributes = MemberAttributes.Public;
            // The constructor calls initializeSceneGraph first, because the InnerNode assignment
            // below reads from the scene that call fills.
            constructor.Statements.Add(
                new CodeMethodInvokeExpression(
                    new CodeThisReferenceExpression(),
                    "initializeSceneGraph"));
            classDecl.Members.Add(constructor);

            // this.InnerNode = (Jalnetia.Core.Node) this.InnerScene.Root.Children[0].Target;
            {
                // InnerNode is taken from the first root child. The scene graph must therefore
                // give the root at least one child whose Target is a Jalnetia.Core.Node.
                CodeExpression toCast =
                    new CodeFieldReferenceExpression(
                        new CodeIndexerExpression(
                            new CodeFieldReferenceExpression(
                                new CodeFieldReferenceExpression(
                                    new CodeFieldReferenceExpression(
                                        new CodeThisReferenceExpression(),
                                        "InnerScene"),
                                    "Root"),
                                "Children"),
                            new CodePrimitiveExpression(0)),
                        "Target");

                CodeExpression cast =
                    new CodeCastExpression(
                            "Jalnetia.Core.Node",
                            toCast);

                CodeStatement assignStat =
                    new CodeAssignStatement(
                        new CodeFieldReferenceExpression(
                            new CodeThisReferenceExpression(),
                            "InnerNode"), cast);

                constructor.Statements.Add(assignStat);
            }
            
            // Composite nodes get local members only. The null remote and interface collections
            // skip those parts in implementInterface.
            implementInterface(cnd.InterfaceDef, classDecl.Members, null, null);
            
            // A non-empty code block is pasted into the class as a raw member snippet once its
            // language is accepted.
            if (cnd.CodeBlock != null && cnd.CodeBlock.Code.Length != 0)
            {
                // An empty language, CodeBlock's default "csharp" and "C#" in any case are C#.
                if (cnd.CodeBlock.Language.Length != 0 && cnd.CodeBlock.Language != "csharp" &&
                    !(cnd.CodeBlock.Language.Equals("C#", StringComparison.CurrentCultureIgnoreCase)))
                {
                    throw new NotSupportedException(Resources.OnlyCSharpSupported);
                }

                // The snippet is emitted as-is inside the class body, so it must contain complete
                // member declarations.
                classDecl.Members.Add(new CodeSnippetTypeMember(cnd.CodeBlock.Code));
            }

            return classDecl;
        }
        
        /// <summary>
        /// This method returns a list of types or other values (generally strings) that are separated with commas
        /// using Regular expressions, this method tokenize the comma separated values into a string[].
        /// </summary>
        /// <param name="s"> Comma separated values </param>
        /// <returns> a list of the comma separated values </returns>
        static string[] ArrayFromCommaSeparated(string s)
        {
            // Entries keep any surrounding whitespace. For example "A, B" yields "A" and " B". An
            // empty string yields an empty array instead of one empty entry.
            string[] v = Regex.Split(s, ",");
            if (v.Length == 1 && v[0].Length == 0)
            {
                v = new string[0];
            }

            return v;
        }
    
        /// <summary>
        /// GenCodeFromAppDef
        /// </summary>
        /// <param name="ad"></param>
        /// <param name="appRODecl"></param>
        /// <param name="appIfDecl"></param>
        /// <returns></returns>
        protected CodeTypeDeclaration GenCodeFromAppDef(
            ApplicationDefinition ad, 
            out CodeTypeDeclaration appRODecl,
            out CodeTypeDeclaration appIfDecl)
        {
            // Unlike composite nodes and resources, the application name gets no suffix and is
            // validated as given.
            if (!m_provider.IsValidIdentifier(ad.Name))
            {
                throw new CompilerException(
                    string.Format("Application name '{0}' is not valid identifer.", ad.Name),
                    CompilerError.InvalidIdentifier);
            }

            CodeTypeDeclaration appDecl = new CodeTypeDeclaration(ad.Name);

            if (appDecl.Name.Length == 0)
            {
                appDecl.Name = CreateNewName();
            }

            appDecl.IsClass = true;
            appDecl.IsPartial = true;
            
            // Application comes first among the base types. Every type listed in Inherit follows,
            // and they are added to the remote-object class as well.
            appDecl.BaseTypes.Add("Application");

            foreach (string inheritedType in ArrayFromCommaSeparated(ad.Inherit))
            {
                appDecl.BaseTypes.Add(inheritedType);
            }

            // A second partial class, named after the application plus "RemoteObject", forwards
            // calls to a host. For example "Viewer" yields ViewerRemoteObject, and the interface
            // below becomes IViewer.
            appRODecl = new CodeTypeDeclaration(appDecl.Name + "RemoteObject");
            appRODecl.IsClass = true;
            appRODecl.IsPartial = true;

            appRODecl.BaseTypes.Add("ApplicationRemoteObject");

            foreach (string inheritedType in ArrayFromCommaSeparated(ad.Inherit))
            {
                appRODecl.BaseTypes.Add(inheritedType);
            }

            /* Constructor */
            {
                
                // The remote object's constructor is internal, takes the host and passes it to its
                // base class.
                CodeConstructor roConstructor = new CodeConstructor();
                roConstructor.Attributes = MemberAttributes.Assembly;
                roConstructor.Parameters.Add(new CodeParameterDeclarationExpression("Jalnetia.IRemotable", "host"));
                roConstructor.BaseConstructorArgs.Add(new CodeVariableReferenceExpression("host"));

                appRODecl.Members.Add(roConstructor);
            }
			
            // The interface collects every interface member declaration. CompileFromDom() makes
            // both classes implement it.
            appIfDecl = new CodeTypeDeclaration("I" + appDecl.Name);
            appIfDecl.IsInterface = true;
            
            /* void initializeSceneGraph ()  */
            {
                CodeMemberMethod initSceneGraphMethod = GenCodeFromSceneGraph(ad.SceneGraph, false);
                appDecl.Members.Add(initSceneGraphMethod);
            }

            /* Constructor */
            {
                CodeConstructor constructor = new CodeConstructor();
                // The application constructor passes null to its base constructor.
                constructor.BaseConstructorArgs.Add(new CodePrimitiveExpression(null));
                constructor.Attributes = MemberAttributes.Public;

                // The remote object is created with this application as its host before the scene
                // graph is built.
                constructor.Statements.Add(
                    new CodeMethodInvokeExpression(
                        new CodeThisReferenceExpression(),
                        "SetRemoteObject",
                        new CodeObjectCreateExpression(
                            appDecl.Name + "RemoteObject",
                            new CodeThisReferenceExpression())));

                // initializeSceneGraph runs after SetRemoteObject, so the remote object already
                // exists while nodes are created.
                constructor.Statements.Add(
                    new CodeMethodInvokeExpression(
                        new CodeThisReferenceExpression(),
                        "initializeSceneGraph"));

                appDecl.Members.Add(constructor);
            }

            // Applications get all three parts: local members, forwarding members on the remote
            // object, and interface declarations.
            implementInterface(ad.InterfaceDef, appDecl.Members, appRODecl.Members, appIfDecl.Members);

            // Same language rule as for composite nodes: an empty language, "csharp", or "C#" in
            // any letter case is accepted.
            if (ad.CodeBlock != null && ad.CodeBlock.Code != "")
            {
                if (ad.CodeBlock.Language != "" && ad.CodeBlock.Language != "csharp" &&
                    !(ad.CodeBlock.Language.Equals("C#", StringComparison.CurrentCultureIgnoreCase)))
                {
                    throw new NotSupportedException(Resources.OnlyCSharpSupported);
                }

                appDecl.Members.Add(new CodeSnippetTypeMember(ad.CodeBlock.Code));
            }
            
            return appDecl;
        }

        /// <summary>
        /// Concatinate two paths, if canat is absolute path nothing happends
        /// </summary>
        /// <param name="path">the path you want to make absolute if not already, can also be an absolute path</param>
        /// <returns>absolute path</returns>
        private string MakeAbsolutePath(string path)
        {
            // Relative paths are resolved against the document's base directory, which
            // CompileFromDom(Document, ...) sets before any resource is processed.
            return this.MakeAbsolutePath(path, m_domBaseDir);
        }

        /// <summary>
        /// Concatinate two paths, if canat is absolute path nothing happends
        /// </summary>
        /// <param name="path">the path you want to make absolute if not already, can also be an absolute path</param>
        /// <param name="relativeThis">the first part of the path.</param>
        /// <returns>absolute path</returns>
        private string MakeAbsolutePath(string path, string relativeThis)
        {
            string absoluteResourceFilePath;
            // Rooted paths are returned unchanged. Others are joined to the base, so "tex/a.png"
            // with base "/proj" becomes "/proj/tex/a.png".
            if (!Path.IsPathRooted(path))
            {
                absoluteResourceFilePath = Path.Combine(relativeThis, path);
            }
            else
            {
                absoluteResourceFilePath = path;
            }

            return absoluteResourceFilePath;
        }
        
        /// <summary>
        /// GenCodeFromResourceDefinition
        /// </summary>
        /// <param name="rd"></param>
        /// <returns></returns>
        protected CodeTypeDeclaration GenCodeFromResourceDefinition(ResourceDefinition rd)
        {
            string rdName;

            // The class name always ends in "Resource". For example "Logo" becomes "LogoResource".
            if(rd.Name.EndsWith("Resource"))
                rdName = rd.Name;
            else
                rdName = rd.Name + "Resource";

            string resourceFilePath = rd.File;
            string absoluteResourceFilePath = this.MakeAbsolutePath(resourceFilePath);

            // The file is copied before the identifier check below. The copy is registered as a
            // temporary file, so the finally block in CompileFromDom() removes it whether or not
            // the check passes.
            string resFile = CreateResourceFile(absoluteResourceFilePath);
            // The original file name, without its directory, is kept separately from the possibly
            // renamed copy and is given only to image resources.
            string cleanResourceFileName = Path.GetFileName(resourceFilePath);

            if (!m_provider.IsValidIdentifier(rdName))
            {
                throw new CompilerException(
                    string.Format("Resource name '{0}' is not valid identifer.", rdName),
                    CompilerError.InvalidIdentifier);
            }

            // Resource classes are not partial, so code-behind files cannot add members to them.
            CodeTypeDeclaration classDecl = new CodeTypeDeclaration(rdName);
            classDecl.IsClass = true;

            // These are exact type tests in order. Any other ResourceDefinition falls back to
            // Jalnetia.Core.Resource.
            if (rd is MeshResourceDefinition)
            {
                classDecl.BaseTypes.Add("Jalnetia.Core.MeshResource");
            }
            else if (rd is ImageResourceDefinition)
            {
                classDecl.BaseTypes.Add("Jalnetia.Core.ImageResource");
            }
            else if (rd is TextResourceDefinition)
            {
                classDecl.BaseTypes.Add("Jalnetia.Core.TextResource");
            }
            else if (rd is AudioResourceDefinition)
            {
                classDecl.BaseTypes.Add("Jalnetia.Core.AudioResource");
            }
            else
            {
                classDecl.BaseTypes.Add("Jalnetia.Core.Resource");
            }

            /* Constructor */
            {
                CodeConstructor constructor = new CodeConstructor();
                constructor.Attributes = MemberAttributes.Public;

                // The constructor passes
                // Assembly.GetExecutingAssembly().GetManifestResourceStream(name) to its base
                // constructor. The name is the embedded copy's name, so at run time the stream is
                // read from the compiled assembly itself.
                CodeMethodInvokeExpression methodInv = new CodeMethodInvokeExpression();
                methodInv.Method =
                        new CodeMethodReferenceExpression(
                            new CodeTypeReferenceExpression("System.Reflection.Assembly"),
                            "GetExecutingAssembly");

                constructor.BaseConstructorArgs.Add(
                            new CodeMethodInvokeExpression(
                                methodInv,
                                "GetManifestResourceStream",
                                new CodePrimitiveExpression(resFile)));

                // Image resources receive the original file name as a second base argument. The
                // other resource kinds get only the stream.
                if (rd is ImageResourceDefinition)
                {
                    constructor.BaseConstructorArgs.Add(new CodePrimitiveExpression(cleanResourceFileName));
                }

                classDecl.Members.Add(constructor);
            }
            return classDecl;
        }

        /// <summary>
        /// CompileFromDom
        /// </summary>
        /// 
        /// <remarks>
        /// It is important to set the right base dir so that the compiler can
        /// resolve relative include paths.
        /// </remarks>
        /// <param name="dom"></param>
        /// <param name="assemblyFile"></param>
        /// <param name="domBaseDir"> Directory for resolving relative paths </param>
        /// <returns></returns>
        public CompileResult CompileFromDom(Document dom, string assemblyFile, string domBaseDir)
        {
            // A null or empty base directory falls back to the process's current directory, which
            // then anchors every relative resource path.
            if (domBaseDir != null && domBaseDir.Length > 0)
                m_domBaseDir = domBaseDir;
            else
                m_domBaseDir = Environment.CurrentDirectory;

            // Paths and types are resolved against the same reference and search-path lists that
            // the compiler later uses.
            ResolveAndReplaceResults resolveResult = dom.ResolveAndReplace(m_assemblyReferences, m_assemblySearchPaths);

            // Unresolved paths stop the compilation before any code is generated. The result lists
            // them with ", " between names.
            if (resolveResult.NodePathResolveResult.UnresolvedPathsCount > 0)
            {
                StringBuilder sb = new StringBuilder();
                int i = 0;
                foreach (string path in resolveResult.NodePathResolveResult.UnresolvedPaths)
                {
                    if (i > 0) sb.Append(", ");
                    sb.Append(path);
                    i++;

                    // i is incremented before this test, so the marker is appended after the
                    // eleventh name. At most eleven names are listed, and the marker appears even
                    // when exactly eleven are unresolved.
                    if (i > 10)
                    {
                        sb.Append("... [more than 10.]");
                        break;
                    }
                }

                log.Error("Dom contains paths or types that cannot be resolved: " + sb.ToString());
                return new CompileResult(CompilerError.UnresolvablePaths, "Error: Dom contains paths or types that cannot be resolved: " + sb.ToString());
            }

            // Unresolved types are reported the same way, with the list ending in a period.
            if (resolveResult.TypeResolveResult.UnresolvedTypes.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                int i = 0;
                foreach (string type in resolveResult.TypeResolveResult.UnresolvedTypes)
                {
                    if (i > 0) sb.Append(", ");
                    sb.Append(type);
                    i++;

                    if (i > 10)
                    {
                        sb.Append("... [more than 10.]");
                        break;
                    }
                }
                sb.Append(".");
                log.Error("Dom contanis types that could not be resolved: " + sb.ToString());
                return new CompileResult(CompilerError.UnresolvableTypes, "Dom contanis types that could not be resolved: " + sb.ToString());
            }

            // The document and output path are stored in fields because the protected
            // CompileFromDom() overload takes no parameters.
            m_domRoot = dom;
            m_assemblyFile = assemblyFile;
            return CompileFromDom();
        }
        
        /// <summary>
        /// Set assembly attributes.
        /// </summary>
        protected void setAssemblyAttributes()
        {
            // The six assembly attributes are taken directly from the document's metadata values.
            string version = m_domRoot.Version;

            m_compileUnit.AssemblyCustomAttributes.Add(
                new CodeAttributeDeclaration(
                    "System.Reflection.AssemblyVersion",
                    new CodeAttributeArgument(new CodePrimitiveExpression(version))));

            m_compileUnit.AssemblyCustomAttributes.Add(
                new CodeAttributeDeclaration(
                    "System.Reflection.AssemblyCompany",
                    new CodeAttributeArgument(new CodePrimitiveExpression(m_domRoot.Company))));

            m_compileUnit.AssemblyCustomAttributes.Add(
                new CodeAttributeDeclaration(
                    "System.Reflection.AssemblyCopyright",
                    new CodeAttributeArgument(new CodePrimitiveExpression(m_domRoot.Copyright))));

            m_compileUnit.AssemblyCustomAttributes.Add(
                new CodeAttributeDeclaration(
                    "System.Reflection.AssemblyDescription",
                    new CodeAttributeArgument(new CodePrimitiveExpression(m_domRoot.Description))));

            m_compileUnit.AssemblyCustomAttributes.Add(
                new CodeAttributeDeclaration(
                    "System.Reflection.AssemblyTitle",
                    new CodeAttributeArgument(new CodePrimitiveExpression(m_domRoot.Title))));

            m_compileUnit.AssemblyCustomAttributes.Add(
                new CodeAttributeDeclaration(
                    "System.Reflection.AssemblyCulture",
                    new CodeAttributeArgument(new CodePrimitiveExpression(m_domRoot.Culture))));
        }

        /// <summary>
        /// CompileFromDom
        /// </summary>
        protected CompileResult CompileFromDom()
        {
            // A fresh temporary collection is created for every compilation in the current
            // directory, with KeepFiles false. The finally block deletes it and sets the field
            // back to null.
            m_tempFiles = new TempFileCollection(".", false);
            // Clearing the list keeps resources from an earlier compilation by this instance from
            // being embedded again.
            m_resourceFiles.Clear();

            try
            {
                // A fresh compile unit is created, so earlier generated types are not carried
                // over.
                m_compileUnit = new CodeCompileUnit();
                
                setAssemblyAttributes();

                CodeNamespace ns = new CodeNamespace(m_domRoot.Namespace);
                m_compileUnit.Namespaces.Add(ns);

                // The document's using list becomes namespace imports, the same list
                // GenCodeFromSceneGraph passes to the scene at run time.
                foreach (string ni in m_domRoot.UsingList)
                {
                    ns.Imports.Add(new CodeNamespaceImport(ni));
                }

                // Jalnetia.Math is always imported because generated value expressions use its types.
                ns.Imports.Add(new CodeNamespaceImport("Jalnetia.Math"));
                
                foreach (TypeDefinition td in m_domRoot.TypeDefinitions)
                {
                    // Each application contributes three types: its interface, its class and its
                    // remote-object class. Both classes add the interface as a base type.
                    if(td is ApplicationDefinition)
                    {
                        CodeTypeDeclaration classDecl;
						CodeTypeDeclaration appIfDecl;
                        CodeTypeDeclaration appRODecl;
					
                        classDecl = GenCodeFromAppDef((ApplicationDefinition)(td), out appRODecl, out appIfDecl);
                        
                        ns.Types.Add(appIfDecl);

                        classDecl.BaseTypes.Add(new CodeTypeReference(appIfDecl.Name));

                        appRODecl.BaseTypes.Add(new CodeTypeReference(appIfDecl.Name));

                        ns.Types.Add(classDecl);
                        ns.Types.Add(appRODecl);
                    }
                    else if(td is CompositeNodeDefinition)
                    {
                        CompositeNodeDefinition cnd = (td as CompositeNodeDefinition);

                        CodeTypeDeclaration classDecl = GenCodeFromCompDef(cnd);

                        ns.Types.Add(classDecl);
                    }
                    else if (td is NodeDefinition)
                    {
                        // CompositeNodeDefinition is tested earlier, so it is handled even if it
                        // is also a NodeDefinition. Other node definitions stop the compilation
                        // with a NotImplemented result.
                        throw new NotImplementedException("Node Definition not implemented");
                    }
                    else if (td is ResourceDefinition)
                    {
                        CodeTypeDeclaration classDecl = GenCodeFromResourceDefinition(td as ResourceDefinition);

                        ns.Types.Add(classDecl);
                    }
                    else
                    {
                        throw new NotSupportedException("Unknown TypeDefinition specialication");
                    }
                }

                // Code generation and compilation run inside the try block, so the listed
                // exceptions from either step become a CompileResult. Any other exception type
                // propagates to the caller.
                CompileResult cr = CompileCodeDom();

                return cr;
            }
            catch (CompilerException ex)
            {
                // CompilerException keeps its own error code. The other three handled exception
                // types map to fixed codes.
                log.Error(ex.Message);
                return new CompileResult(ex.ErrorCode, "Error: " + ex.Message);
            }
            catch (InternalCompilerException ex)
            {
                log.Error(ex.Message);
                return new CompileResult(CompilerError.InternalCompilerError, "Error: " + ex.Message);
            }
            catch (NotImplementedException ex)
            {
                log.Error(ex.Message);
                return new CompileResult(
                   CompilerError.NotImplementedInternalCompilerError,
                   "Error: Internal Compiler Error (Not implemented) - " + ex.Message);
            }
            catch (NotSupportedException ex)
            {
                log.Error(ex.Message);
                return new CompileResult(CompilerError.NotSupported, "Error: Not Supported - " + ex.Message);
            }
            finally
            {
                // Deleting here removes the copied resources and compiler intermediates on
                // success, on handled failures and on exceptions that propagate.
                m_tempFiles.Delete();
                m_tempFiles = null;
            }
        }
        #endregion
        
        #region From XML
        /// <summary>
        /// CompileFromXmlFile
        /// </summary>
        /// <param name="xmlfile"></param>
        /// <param name="assemblyFile"></param>
        public void CompileFromXmlFile(string xmlfile, string assemblyFile)
        {
            // Resolve search path.
            string absPath = System.IO.Path.GetFullPath(xmlfile);
            // The XML file's directory becomes the base directory for relative paths in the
            // document.
            string domBaseDir = System.IO.Path.GetDirectoryName(absPath);
            // Only the file name is kept and then recombined with the base directory, which yields
            // the same absolute file path.
            xmlfile = System.IO.Path.GetFileName(xmlfile);

            // Jalnetia dom search path, relative to base dir + path set up by compiler.
            string absDomPath = System.IO.Path.Combine(domBaseDir, xmlfile);
            
            Document dom;
            try
            {
                // The file is opened in FileMode.Open, so a missing file throws
                // FileNotFoundException, which is caught below.
                using (FileStream fs = File.Open(absDomPath, FileMode.Open))
                {
                    dom = DomXmlReader.Read(
                        fs,
                        m_assemblyReferences,
                        m_assemblySearchPaths);
                }
            }
            catch (XmlReadException e)
            {
                // Read failures are echoed to the console above verbosity 3 and then rethrown
                // unchanged.
                if (Verbose > 3)
                {
                    Console.Out.WriteLine(e.ToString()); ;
                }

                throw;
            }
            catch (FileNotFoundException e)
            {
                if (Verbose > 3)
                {
                    Console.Out.WriteLine(e.ToString()); ;
                }

                throw;
            }
            catch (DomException e)
            {
                if (Verbose > 3)
                {
                    Console.Out.WriteLine(e.ToString()); ;
                }

                throw;
            }
            
            // From here the compilation follows the same path as a direct CompileFromDom call,
            // with the XML file's directory as the base.
            CompileResult result = CompileFromDom(dom, assemblyFile, domBaseDir);

            // Every collected output line is printed, whether the compile succeeded or failed.
            foreach (string str in result.Output)
            {
                Console.WriteLine(str);
            }

            // Any error code other than the enum's zero value becomes a CompilerException after
            // the output has been printed.
            if (result.ErrorCode != 0)
            {
                throw new CompilerException("Compile error " + result, result.ErrorCode);
            }
        }
        #endregion
    }
    #endregion
}
