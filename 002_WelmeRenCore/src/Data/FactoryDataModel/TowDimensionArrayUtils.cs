/*
 * Copies and resizes jagged double arrays used as square travel-time tables, where row i and
 * column i refer to the same index; DMStation.CopyTravelTimes uses CopyArray. Resizing keeps the
 * table square by adding or removing rows and columns together. It falls back to a fresh 1×1 table
 * holding zero when the input is null or the result would be empty.
 */
namespace WelmeRen.Core.Data.FactoryDataModel
{
    public static class TowDimensionArrayUtils
    {
        /// <summary>
        /// Each non-null row is copied into a new array, so changing the copy never changes the
        /// source; null input and null rows stay null.
        /// </summary>
        public static double[][] CopyArray(double[][] sourceArray)
        {
            if (sourceArray == null)
            {
                return null;
            }
            double[][] copyArray = new double[sourceArray.Length][];
            for (int i = 0; i < sourceArray.Length; i++)
            {
                if (sourceArray[i] == null)
                {
                    copyArray[i] = null;
                }
                else
                {
                    copyArray[i] = new double[sourceArray[i].Length];
                    for (int j = 0; j < sourceArray[i].Length; j++)
                    {
                        copyArray[i][j] = sourceArray[i][j];
                    }
                }
            }
            return copyArray;
        }

        /// <summary>
        /// Removes row removeRowIndex and the column with the same index. An out-of-range index
        /// returns the source instance itself, not a copy. Each non-null row must be at least as
        /// long as the row count, since columns are read up to it. Example: from a 3×3 table,
        /// removing index 1 keeps rows and columns 0 and 2, which become 0 and 1 in a 2×2 result.
        /// </summary>
        public static double[][] NarrowArray(double[][] sourceArray, int removeRowIndex)
        {
            if (sourceArray == null)
            {
                return CreateDefaultTravelTimes();
            }
            int originalArrayRowNumber = sourceArray.Length;
            if (removeRowIndex < 0 || removeRowIndex >= originalArrayRowNumber)
            {
                return sourceArray;
            }
            int newArrayRowNumber = originalArrayRowNumber - 1;
            if (newArrayRowNumber <= 0)
            {
                return CreateDefaultTravelTimes();
            }
            double[][] newArray = new double[newArrayRowNumber][];
            for (int rowIndex = 0; rowIndex < originalArrayRowNumber; rowIndex++)
            {
                if (rowIndex != removeRowIndex)
                {
                    int newRowIndex = rowIndex >= removeRowIndex ? rowIndex - 1 : rowIndex;
                    if (sourceArray[rowIndex] == null)
                    {
                        newArray[newRowIndex] = null;
                    }
                    else
                    {
                        newArray[newRowIndex] = new double[newArrayRowNumber];
                        for (int colIndex = 0; colIndex < originalArrayRowNumber; colIndex++)
                        {
                            if (colIndex != removeRowIndex)
                            {
                                int newColIndex = colIndex >= removeRowIndex ? colIndex - 1 : colIndex;
                                newArray[newRowIndex][newColIndex] = sourceArray[rowIndex][colIndex];
                            }
                        }
                    }
                }
            }
            return newArray;
        }

        /// <summary>
        /// Adds rowNumber rows and the same number of columns. Example: a 2×2 table grown by 1
        /// becomes 3×3, with the old values in the top-left 2×2 and zeros in the new row and
        /// column. A rowNumber of zero or less returns the source instance, and a null or empty
        /// source returns the 1×1 default whatever rowNumber is.
        /// </summary>
        public static double[][] ExpandArrary(double[][] sourceArray, int rowNumber)
        {
            if (rowNumber  <=  0)
            {
                return sourceArray;
            }
            if (sourceArray  == null || sourceArray.Length  ==  0)
            {
                return CreateDefaultTravelTimes();
            }

            int originalArrayRowNumber = sourceArray.Length;
            int newArrayRowNumber = originalArrayRowNumber + rowNumber;
            double[][] newArray = new double[newArrayRowNumber][];
            for (int rowIndex = 0; rowIndex < newArrayRowNumber; rowIndex++)
            {
                if (rowIndex < originalArrayRowNumber)
                {
                    // A null original row stays null, while new rows are always allocated.
                    if (sourceArray[rowIndex]  ==  null)
                    {
                        newArray[rowIndex] = null;
                        continue;
                    }
                }

                newArray[rowIndex] = new double[newArrayRowNumber];
                for (int colIndex = 0; colIndex < newArrayRowNumber; colIndex++)
                {
                    if (rowIndex < originalArrayRowNumber && colIndex < originalArrayRowNumber)
                    {
                        newArray[rowIndex][colIndex] = sourceArray[rowIndex][colIndex];
                    }
                    else
                    {
                        newArray[rowIndex][colIndex] = 0.0;
                    }
                }
            }
            return newArray;
        }

        public static double[][] CreateDefaultTravelTimes()
        {
            double[][] travelTimes = new double[1][];
            travelTimes[0] = new double[1];
            travelTimes[0][0] = 0;
            return travelTimes;
        }
    }
}
