/*
 * Holds a variants table column's name, visibility flag and column type. ToString returns the
 * name, which stays null after the parameterless constructor.
 */
namespace WelmeRen.Core.AssetVariant.Objects
{
    public class VariantsTableColumn
    {
        public VariantsTableColumn()
        {
        }

        public VariantsTableColumn(string columnName)
        {
            this.ColumnName = columnName;
        }

        public string ColumnName { get; set; }
        public bool IsVisible { get; set; }
        public VariantsColumnType ColumnType { get; set; }

        public override string ToString()
        {
            return this.ColumnName;
        }
    }
}
