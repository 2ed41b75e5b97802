using System;

namespace WelmeRen.Core.AssetService.Objects
{
  /// <summary>
  /// Contains connector class information needed
  /// by the client UI to display.
  /// </summary>
  /// <remarks>
  /// None of the properties in this structure
  /// should be persisted
  /// </remarks>
  public sealed class ConnectorClassInfo : IEquatable<ConnectorClassInfo>
  {
    #region init
    
    internal ConnectorClassInfo()
    {
      Name = LibraryName = LibraryPath = string.Empty;
    }

    internal ConnectorClassInfo(string name, string libraryName, string libraryPath)
    {
      Name = name;
      LibraryName = libraryName;
      LibraryPath = libraryPath;
    }

    /// <summary>
    /// The name is the file name without its extension, e.g. "Pipe.xlsx" gives "Pipe". FilePath
    /// must be set before SetSystemFlag, which reads it.
    /// </summary>
    internal ConnectorClassInfo(System.IO.FileInfo file, LibraryInfo lib)
      : this(System.IO.Path.GetFileNameWithoutExtension(file.Name), lib.Name, lib.Path)
    {
      FilePath = file.FullName;
      SetSystemFlag(lib.IsSystem);
    }

    private void SetSystemFlag(bool isSystemLibrary)
    {
      //If we know the library this file is in is NOT a system library, then no connecter is in the system.
      if (isSystemLibrary)
      {
        // A class counts as system only if its file sits directly in
        // <LibraryPath>\ConnectorClasses. A file in a subfolder of that folder is not system.
        string systemConnectorFolder = System.IO.Path.Combine(LibraryPath, "ConnectorClasses");
        IsSystem = Misc.PathUtilities.PathsAreEqual(systemConnectorFolder, System.IO.Path.GetDirectoryName(FilePath));
      }
      else
      {
        IsSystem = false;
      }
    }

    #endregion init

    #region properties

    /// <summary>
    /// The name of this connector
    /// </summary>
    /// <remarks>
    /// This is the only variable restricted to the internal types. If 
    /// people use unaccepted names, it's up to the client code to sort them out.
    /// </remarks>
    internal string Name { get; set; }

    /// <summary>
    /// The name of the Inventor library this file
    /// was found in
    /// </summary>
    public string LibraryName { get; set; }

    /// <summary>
    /// The path on the disk where this library is stored
    /// </summary>
    public string LibraryPath { get; set; }

    /// <summary>
    /// The full path to the .xls file - not used
    /// in the equality operators below, since two
    /// connector classes could have an identical name
    /// and library but have a different file extension
    /// (xls, xlsx etc)
    /// </summary>
    public string FilePath { get; set; }

    /// <summary>
    /// True if this connector class is in the
    /// system library for this install of Inventor
    /// </summary>
    public bool IsSystem { get; set; }

    /// <summary>
    /// LibraryName is not checked, so an entry with an empty library name can still be valid.
    /// </summary>
    public bool IsValid { get { return !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(LibraryPath); } }
    # endregion

    #region equality

    /// <summary>
    /// Uses only the three string lengths, so all three must be non-null here.
    /// </summary>
    public override int GetHashCode()
    {
      return (Name.Length ^
              LibraryName.Length ^
              LibraryPath.Length);
    }

    public override bool Equals(object obj)
    {
      // An exact type match is required. It can only be ConnectorClassInfo because the class is
      // sealed.
      if (obj == null || GetType() != obj.GetType())
      {
        return false;
      }

      return Equals((ConnectorClassInfo)obj);
    }

    public bool Equals(ConnectorClassInfo other)
    {
      if (ReferenceEquals(other, null))
      {
        return false;
      }

      // Name and LibraryName use ordinal, case-sensitive comparison. FilePath and IsSystem play no
      // part in equality.
      if (Name != other.Name)
      {
        return false;
      }

      if (LibraryName != other.LibraryName)
      {
        return false;
      }

      // Paths go through PathUtilities rather than plain string comparison.
      return Misc.PathUtilities.PathsAreEqual(LibraryPath, other.LibraryPath);
    }

    public static bool operator ==(ConnectorClassInfo info1, ConnectorClassInfo info2)
      => ReferenceEquals(info1, null) ? ReferenceEquals(info2, null) : info1.Equals(info2);

    public static bool operator !=(ConnectorClassInfo info1, ConnectorClassInfo info2)
      => !(info1 == info2);

    #endregion equality
  }
}
