namespace WelmeRen.Core.AssetService.Objects
{
  /// <summary>
  /// Container class that specifies the path to a library folder and its name.
  /// </summary>
  public class LibraryInfo
  {
    /// <summary>
    /// IsSystem is not set here, so it stays false until a caller sets it.
    /// </summary>
    public LibraryInfo(string name, string path)
    {
      Name = name;
      Path = path;
    }

    public string Name { get; set; }
    public string Path { get; set; }
    /// <summary>
    /// A flag to determine if this Library is the default system library or not.
    /// </summary>
    public bool IsSystem { get; set; }
  }
}
