/*
 * Adds a settable path-to-id converter to the writer contract.
 */
using ConsumerHelpers.Storage;
using ConsumerHelpers.Storage.Response.XML;
using System.Collections.Generic;

namespace WelmeRen.Web.Storage.IO
{
    public partial interface IWriter
    {
        IPathIdConverter PathIdConverter { get; set; }
    }
}
