/*
 * Kinds of binary payload an asset can hold, from common data to thumbnails.
 */
using System.Reflection;

namespace WelmeRen.Web.Storage.CaaS
{
    [Obfuscation]
    public enum CaasBinaryType
    {
        Common,
        FamilyXml,
        DwfPreview,
        LocaleMap,
        Thumbnail,
        Comment,
        FyscRepresentation,
    }
}
