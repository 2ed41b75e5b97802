/*
 * Names the editor kinds for instances and the data kinds for custom data.
 */
namespace WelmeRen.Core.Data.AssetService.Objects
{

    public enum InstanceEditorType
    {
        Default,  // Default .Net editor
        iLogic
    }

    public enum CustomDataType
    {
        Date,
        Text,
        Number,
        YesOrNo
    }
}
