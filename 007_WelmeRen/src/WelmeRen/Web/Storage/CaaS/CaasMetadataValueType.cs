/*
 * Value kinds a metadata entry can hold: text, date, number or yes/no.
 */
namespace WelmeRen.Web.Storage.CaaS
{
    public enum CaasMetadataValueType
    {
        Text,
        Date,
        Number,
        YesOrNo,
    }
}
