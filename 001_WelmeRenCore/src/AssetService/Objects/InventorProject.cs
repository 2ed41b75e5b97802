using WelmeRen.Core.Main;
using WelmeRen.Core.Settings;
using Inventor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace WelmeRen.Core.AssetService.Objects
{
  public static class InventorProject
  {
    // Project files currently being read on this thread, used to stop include cycles.
    [ThreadStatic]
    private static HashSet<string> visitingProjectPaths;

    /// <summary>
    /// True only if the file exists, parses as XML, and its first child node is an InventorProject
    /// element. IO errors such as access denied are not caught.
    /// </summary>
    internal static bool IsValidInventorProjectFile(string fileName)
    {
      if (File.Exists(fileName))
      {
        XPathNavigator navigator = null;
        try
        {
          navigator = GetProjectFileNavigator(fileName);
        }
        catch (XmlException)
        {
          //we failed to parse an XML document, must not be an inventor project file
          return false;
        }

        if (!navigator.MoveToFirstChild())
        {
          return false;
        }
        // If the xml wasn't sane, give up
        if (navigator.LocalName != "InventorProject")
        {
          return false;
        }
        return true;
      }
      return false;
    }

    private static XPathNavigator GetProjectFileNavigator(string projectFilePath)
    {
      XPathDocument document = null;
      // FileShare.ReadWrite allows reading while another process has the file open for writing.
      using (FileStream fileStream = new FileStream(projectFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
      {
        // The document is fully loaded here, so the navigator stays usable after the stream
        // closes.
        document = new XPathDocument(fileStream);
      }
      return document.CreateNavigator();
    }

    internal static IEnumerable<LibraryInfo> GetInventorProjectLibraries()
    {
      // Any failure yields an empty list, so callers cannot tell an error apart from a project
      // without libraries.
      try
      {
        // just return an empty list if something goes wrong
        return GetInventorProjectLibrariesInner();
      }
      catch (Exception)
      {
        return new List<LibraryInfo>();
      }
    }

    private static IEnumerable<LibraryInfo> GetInventorProjectLibrariesInner()
    {
      // Precedence is the running Inventor, then the document project from settings, then the
      // general project from settings.
      var app = FactoryCore.InventorServerObject;

      // first check if Inventor is running
      if (app != null)
      {
        return GetInventorProjectLibraries(app);
      }      

      // otherwise parse the project file in the settings
      string projectFilePath = ContentSettings.CurrentSettings.InventorProjectForLibraries;
      string projectFilePathForDocument = ContentSettings.CurrentSettings.InventorDocumentProjectForLibraries;
      if (!string.IsNullOrEmpty(projectFilePathForDocument) && File.Exists(projectFilePathForDocument))
      {
        return GetInventorProjectLibraries(projectFilePathForDocument);
      }
      if (!string.IsNullOrEmpty(projectFilePath) && File.Exists(projectFilePath))
      {
        return GetInventorProjectLibraries(projectFilePath);
      }

      return new List<LibraryInfo>();
    }
    /// <summary>
    /// Returns a list of *UNCHECKED* paths to Content Center Libraries
    /// </summary>
    internal static IEnumerable<LibraryInfo> GetInventorProjectLibraries(InventorServerObject application)
    {
      var libraries = new List<LibraryInfo>();
      // Without an active content center path this stays empty, and no library is filtered out
      // unless its own trimmed path is empty.
      string contentCenterPath = "";
      if (application != null && application.DesignProjectManager != null &&
          application.DesignProjectManager.ActiveDesignProject != null &&
          application.DesignProjectManager.ActiveDesignProject.ContentCenterPath != null)
      {
          contentCenterPath = application.DesignProjectManager.ActiveDesignProject.ContentCenterPath.TrimEnd(Path.DirectorySeparatorChar);
      }


      try
      {
        int libraryCount;
        string[] libNames = new string[0];
        string[] libPaths = new string[0];
        // Any exception from this COM call or the loop is swallowed, and the libraries collected
        // so far are returned.
        application.FileLocations.Libraries(out libraryCount, ref libNames, ref libPaths);
        for (int i = 0; i < libraryCount; i++)
        {
          // filter ContentCenter out
          if (String.Compare(libPaths[i].TrimEnd(Path.DirectorySeparatorChar), contentCenterPath, StringComparison.OrdinalIgnoreCase) != 0)
            libraries.Add(new LibraryInfo(libNames[i], libPaths[i]));
        }
      }
      catch (Exception)
      {
      }
      return libraries;
    }

    /// <summary>
    /// Returns the first Workspace path only, and only if it resolves to an existing directory.
    /// Otherwise it returns an empty string.
    /// </summary>
    public static string GetInventorProjectWorkspace(string projectFilePath)
    {
      if (!IsValidInventorProjectFile(projectFilePath))
      {
        return String.Empty;
      }
      var workspacePath = String.Empty;
      try
      {
        var doc = GetProjectFileNavigator(projectFilePath);
        var projectPaths = doc.Select("/InventorProject/ProjectPaths/ProjectPath[@pathtype='Workspace']");
        projectPaths.MoveNext();
        XPathNavigator projectPath = projectPaths.Current;
        string pathName = (string)projectPath.Evaluate("string(PathName)");
        string xpathPath = (string)projectPath.Evaluate("string(Path)");
        // Both PathName and Path must be non-empty.
        if (!String.IsNullOrEmpty(pathName) && !String.IsNullOrEmpty(xpathPath))
        {
          var libPath = GetAbstractFilePath(xpathPath, projectFilePath);
          if (Directory.Exists(libPath))
          {
            workspacePath = libPath;
          }
        }

      }
      catch (XmlException) { } // fail quietly if we can't load an invalid Project file
      return workspacePath;
    }

    public static IEnumerable<LibraryInfo> GetInventorProjectLibraries(string projectFilePath)
    {
      var paths = new List<LibraryInfo>();
      if (!IsValidInventorProjectFile(projectFilePath))
      {
        return paths;
      }
      if (visitingProjectPaths == null)
      {
        visitingProjectPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      }
      string fullProjectFilePath = Path.GetFullPath(projectFilePath);
      if (!visitingProjectPaths.Add(fullProjectFilePath))
      {
        return paths;
      }
      try
      {
        var doc = GetProjectFileNavigator(projectFilePath);
        // Example of Inventor Project XML file:
        //<?xml version="1.0" encoding="utf-8" ?>
        //<InventorProject>
        //  <ProjectOptions>
        //    <IncludedProject>E:/Test/projects/Child/Child.ipj</IncludedProject>
        //  </ProjectOptions>
        //  <ProjectPaths>
        //    <ProjectPath pathtype="Default">
        //      <PathName>$(DefaultProjectDir)</PathName>
        //      <Path>E:/Test/projects/Child/</Path>
        //    </ProjectPath>
        //    <ProjectPath pathtype="Library">
        //      <PathName>$(DefaultParts)</PathName>
        //      <Path>E:/Test/projects/ContentCenter/Collections/Content Center Files</Path>
        //    </ProjectPath>
        //  </ProjectPaths>
        //</InventorProject>

        // get child project libraries first        
        var includedProjectPaths = doc.Select("/InventorProject/ProjectOptions/IncludedProject");
        // Libraries from included projects are listed before this project's own libraries. Each
        // included project is read recursively.
        while (includedProjectPaths.MoveNext())
        {
          // includedProject will be an absolute path
          string includedProjectPath = includedProjectPaths.Current.Value;
          if (!String.IsNullOrEmpty(includedProjectPath) && File.Exists(includedProjectPath))
          {
            paths.AddRange(GetInventorProjectLibraries(includedProjectPath));
          }
        }
        // then get everything in Libraries
        var projectPaths = doc.Select("/InventorProject/ProjectPaths/ProjectPath[@pathtype='Library']");
        while (projectPaths.MoveNext())
        {
          XPathNavigator projectPath = projectPaths.Current;
          string pathName = (string)projectPath.Evaluate("string(PathName)");
          string xpathPath = (string)projectPath.Evaluate("string(Path)");
          // Entries without a PathName are skipped even when their Path is set.
          if (!String.IsNullOrEmpty(pathName) && !String.IsNullOrEmpty(xpathPath))
          {
            // the project paths might be relative or absolute
            var libPath = GetAbstractFilePath(xpathPath, projectFilePath);
            // Only existing directories are returned, which a missing mapped or network drive also
            // fails.
            if (Directory.Exists(libPath))
            {
              paths.Add(new LibraryInfo (pathName, libPath));
            }
          }
        }
      }
      catch (XmlException) { } // fail quietly if we can't load an invalid Project file
      finally
      {
        visitingProjectPaths.Remove(fullProjectFilePath);
      }
      return paths;
    }
    /// <summary>
    /// Absolute paths come back unchanged. Relative ones are resolved against the project file's
    /// folder, e.g. "C:\P\a.ipj" with "Lib\..\Parts" gives "C:\P\Parts".
    /// </summary>
    private static String GetAbstractFilePath(string libraryPath, string projectFilePath)
    {
      if (String.IsNullOrEmpty(libraryPath))
        throw new ArgumentNullException("libraryPath");
      if (String.IsNullOrEmpty(projectFilePath))
        throw new ArgumentNullException("projectFilePath");

      string fileName = null;      
      // Drive paths such as "E:/Test/x" or "C:\x" parse as absolute file URIs, so they count as
      // absolute here.
      var uriLibraryPath = new Uri(libraryPath, UriKind.RelativeOrAbsolute);
      // check at the top to see if we got a full path to a file
      if (uriLibraryPath.IsAbsoluteUri)
      {
        fileName = libraryPath;
      }
      else
      {
        // then this is relative to the directory of the project file
        var projectFile = new FileInfo(projectFilePath);        
        fileName = new DirectoryInfo(Path.Combine(projectFile.DirectoryName, libraryPath)).FullName;
      }
      return fileName;
    }
  }
}
