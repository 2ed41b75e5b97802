using System.Collections.Generic;

namespace WelmeRen.Server.CoreData
{
    /// <summary>
    /// A page of results returned by a list or search request of the factory server.
    /// </summary>
    public class ResultList<T>
    {
        public List<T> ResultData { get; set; }
    }
}
