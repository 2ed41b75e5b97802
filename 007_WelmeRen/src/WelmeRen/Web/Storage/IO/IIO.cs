namespace WelmeRen.Web.Storage.IO
{
    /// <summary>
    /// A storage that is both read and written, by id or by server path.
    /// </summary>
    public interface IIO : IReader, IWriter
    {
    }
}
