using System;
using System.IO;
using System.Collections.Generic;

using ICSharpCode.SharpZipLib.Zip;

using Jalnetia.Dom;
using Jalnetia.Dom.Xml;

namespace Jalnetia.Design.SceneBuilder
{
  /// <summary>
  /// The VisProjFile class handles creating and extracting visproj package files.
  /// They contain scene files and additional resources.
  /// </summary>
  public class VisProjFile : IDisposable
  {
    /// <summary>
    /// Convert a folder with resources and one scene file into a visproj package
    /// </summary>
    /// <param name="folder">Folder to process</param>
    /// <param name="outputFilePath">The target filename</param>
    public static void CreateFromFolder(string folder, string outputFilePath)
    {
      // Packs the whole folder, subfolders included (recursive flag true), with an empty file
      // filter.
      FastZip zip = new FastZip();
      zip.CreateZip(outputFilePath, folder, true, "");
    }

    /// <summary>
    /// Decompress a visproj package to a folder for further modification.
    /// </summary>
    /// <param name="visprojPackageFile">Package file to decompress</param>
    /// <param name="outputFolder">Where to extract the package contents to</param>
    public static void UnpackToFolder(string visprojPackageFile, string outputFolder)
    {
      FastZip zip = new FastZip();
      zip.ExtractZip(visprojPackageFile, outputFolder, "");
    }

    /// <summary>
    /// Duplicate a VisProjFile object and any opened files within it
    /// </summary>
    /// <param name="sourceFile">File to duplicate</param>
    /// <param name="targetFileName">Target filename</param>
    /// <returns>A newly created VisProjFile object</returns>
    public static VisProjFile Duplicate(VisProjFile sourceFile, string targetFileName)
    {
      // Close deletes the extracted folder without flushing it. Unflushed edits to an existing
      // source archive are lost, and reopening extracts the archive again from disk into a new
      // temp folder. A source never written to disk is flushed first.
      bool alreadyClosed = sourceFile.archiveClosed;

      if (!alreadyClosed && !File.Exists(sourceFile.FilePath)) sourceFile.Flush();
      if (!alreadyClosed) sourceFile.Close();
      // Overwrites any existing target file.
      File.Copy(sourceFile.FilePath, targetFileName, true);
      if (!alreadyClosed)
      {
        sourceFile.EnsureArchiveIsOpened();
        if (sourceFile.mainSceneFile != "") sourceFile.mainSceneFile = sourceFile.GetMainSceneFile();
      }

      return new VisProjFile(targetFileName);
    }

    /// <summary>
    /// Path to the file on disk
    /// </summary>
    public string FilePath
    {
      get { return outputFileName; }
    }

    /// <summary>
    /// Type of Resource to add to the Visproj
    /// </summary>
    public enum ResourceType
    {
      /// <summary>
      /// An image resource
      /// </summary>
      Image,

      /// <summary>
      /// A geometry resource
      /// </summary>
      Geometry
    }

    const string mainSceneFileName = "main";

    /// <summary>
    /// The extension of visproj files
    /// </summary>
    public const string ArchiveFileExtension = ".vis";

    /// <summary>
    /// The extension of scene files in visproj packages
    /// </summary>
    public const string SceneFileExtension = ".daliml";

    internal const string ResourceFolder = "resources";
    internal const string ImageFolder = "images";
    internal const string GeometryFolder = "meshes";

    string outputFolder;
    string outputFileName;
    List<string> tempFiles = new List<string>(20);
    bool archiveClosed = true;
    string mainSceneFile = "";

    /// <summary>
    /// Constructor for the VisProjFile class, creates or opens a visproj file.
    /// </summary>
    /// <param name="fileName">The file to create or open.</param>
    public VisProjFile(string fileName)
    {
      // An existing file is extracted at once. A new file starts as an empty, already-open temp
      // folder with no archive on disk until Flush, and MainSceneFile stays empty until a scene is
      // added.
      outputFileName = fileName;
      archiveClosed = true;
      if (File.Exists(fileName))
      {
          EnsureArchiveIsOpened();
          mainSceneFile = GetMainSceneFile();
      }
      else
      {
        SetupOutputFolder();
        archiveClosed = false;
      }
    }

    /// <summary>
    /// The main scene file contained in the visproj file
    /// </summary>
    public string MainSceneFile
    {
        get { return mainSceneFile; }
    }

    string GetMainSceneFile()
    {
      string path = outputFolder + Path.DirectorySeparatorChar + mainSceneFileName + SceneFileExtension;
      // The fallback copy lands in the temp folder, so the next Flush packs both the found file
      // and the new "main" copy.
      if (!File.Exists(path))
      {
        // If a main scene file is not found, try to find a scene file and use that.
        // The User's scene file with be copied the the 'main' scene file name.
        string[] sceneFiles = Directory.GetFiles(outputFolder, "*" + SceneFileExtension);

        if (sceneFiles.Length == 0)
          throw new InvalidOperationException("Archive does not contain a scene file.");

        // Directory.GetFiles does not guarantee any order, so which scene becomes main is
        // undefined when several exist.
        File.Copy(sceneFiles[0], path);
      }
      return path;
    }

    /// <summary>
    /// Add a scene to the files contained in the VisprojFile object, be sure to call Flush when you're done.
    /// </summary>
    /// <param name="domDocument">The scene document to add.</param>
    public void AddSceneFile(Document domDocument)
    {
      AddSceneFile(domDocument, mainSceneFileName);
    }

    /// <summary>
    /// Add a scene to the files contained in the VisprojFile object, be sure to call Flush when you're done.
    /// </summary>
    /// <param name="domDocument">The scene document to add.</param>
    /// <param name="fileName">The filename of the scene in the file.</param>
    public void AddSceneFile(Document domDocument, string fileName)
    {
      EnsureArchiveIsOpened();

      string outputFile = outputFolder + Path.DirectorySeparatorChar + fileName + SceneFileExtension;

      // FileMode.Create overwrites a scene that has the same name.
      using (Stream outputStream = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
      {
        DomXmlWriter.Write(outputStream, domDocument);
        tempFiles.Add(outputFile);
      }
      // When fileName is not "main" and no main scene exists yet, this copies the new scene to
      // main.
      mainSceneFile = GetMainSceneFile();
    }

    /// <summary>
    /// add resource to the visproj file
    /// </summary>
    /// <param name="sourceType">Must be a ResourceType.Image or ResourceType.Geometry</param>
    /// <param name="sourceFile">The file to add as a resource</param>
    /// <returns>The file path relative to the package root.</returns>
    public string AddResourceFile(ResourceType sourceType, string sourceFile)
    {
      EnsureArchiveIsOpened();

      // Only the file name is kept. Two sources with the same name from different folders
      // overwrite each other. The returned path uses the platform separator, for example
      // "resources\images\a.png" on Windows.
      string relativeOutputFile = ResourceFolder + Path.DirectorySeparatorChar + 
            (sourceType == ResourceType.Image ? ImageFolder : GeometryFolder) +
            Path.DirectorySeparatorChar + 
            Path.GetFileName(sourceFile);
      string absoluteOutputFile = outputFolder + Path.DirectorySeparatorChar + relativeOutputFile;

      File.Copy(sourceFile, absoluteOutputFile, true);
      tempFiles.Add(absoluteOutputFile);

      return relativeOutputFile;
    }

    protected void EnsureArchiveIsOpened()
    {
      if (archiveClosed)
      {
        // Each reopen extracts into a fresh temp folder, never a reused one.
        SetupOutputFolder();

        FastZip zip = new FastZip();
        zip.ExtractZip(outputFileName, outputFolder, "");

        archiveClosed = false;
      }
    }

    public void Flush()
    {
      // Repacks the entire temp folder over the archive. Call this before Close or Dispose,
      // because neither of them saves.
      CreateFromFolder(outputFolder, outputFileName);
    }

    public void Close()
    {
      CleanUpIntermediateFiles();
      archiveClosed = true;
    }

    protected void SetupOutputFolder()
    {
      // GetTempPath ends with a separator, so plain concatenation gives a valid path.
      outputFolder = Path.GetTempPath() + Guid.NewGuid().ToString();
      while (Directory.Exists(outputFolder))
      {
        outputFolder = Path.GetTempPath() + Guid.NewGuid().ToString();
      }
      DirectoryInfo di = Directory.CreateDirectory(outputFolder);
      DirectoryInfo rdi = di.CreateSubdirectory(ResourceFolder);
      rdi.CreateSubdirectory(ImageFolder);
      rdi.CreateSubdirectory(GeometryFolder);
    }

    private void CleanUpIntermediateFiles()
    {
      try
      {                
        foreach (string f in tempFiles)
          File.Delete(f);
        // Deleting the folder removes everything, including files not tracked in tempFiles.
        Directory.Delete(outputFolder, true);
      }
      catch (IOException)
      {
        // Only IOException is caught, for example when a file is still in use. The folder is
        // queued for CleanupLockedFiles, and other exceptions propagate.
        lock (cleanupList)
        {
            cleanupList.Add(outputFolder);
        }
      }
    }

    static List<string> cleanupList = new List<string>();

    public static void CleanupLockedFiles()
    {
      lock (cleanupList)
      {
        // Folders that still fail are dropped by the Clear below and are not retried.
        foreach (string s in cleanupList)
        {
          try
          {
            Directory.Delete(s, true);
          }
          catch (IOException) { }
        }
        cleanupList.Clear();
      }
    }

    private bool disposed = false;

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    void Dispose(bool disposing)
    {
      if (!this.disposed)
      {
        if (disposing)
        {
            // Dispose never flushes. Unsaved changes are discarded with the temp folder.
            if (!archiveClosed)
            {
              Close();
            }
         }

        // Indicate that the instance has been disposed.
        disposed = true;
      }
    }

    /// <summary>
    /// Cleanup constructor
    /// </summary>
    ~VisProjFile()
    {
      // The finalizer passes false, so it never deletes temp files. Only an explicit Dispose or
      // Close cleans up.
      Dispose(false);
    }
  }
}
