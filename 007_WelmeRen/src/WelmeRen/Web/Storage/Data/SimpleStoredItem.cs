/*
 * Flat record of one stored entry: its id, parent id, path, modification time, file-or-folder flag
 * and hash.
 */
using System;

namespace WelmeRen.Web.Storage.Data
{
    public class SimpleStoredItem
    {
        public string ParentId { get; set; }
        public string ResourceId { get; set; }
        public string Path { get; set; }
        public DateTime ModifiedTime { get; set; }
        public bool IsFile { get; set; }
        public string Hash { get; set; }
    }
}
