/*
 * Kinds of variant table column, implicitly numbered 0 (numeric) to 2 (boolean).
 */
namespace WelmeRen.Core.AssetVariant.Objects
{
    public enum VariantsColumnType
    {
        NumericColumn = 0,
        TextColumn,
        BooleanColumn
    }
}
