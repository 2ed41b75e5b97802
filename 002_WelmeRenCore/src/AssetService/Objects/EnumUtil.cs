using System;
using System.Linq;
using System.Xml.Serialization;

namespace WelmeRen.Core.AssetService.Objects
{
    /// <summary>
    /// Turns stored integers back into enum values.
    /// </summary>
    public static class EnumUtil
    {
        /// <summary>  
        /// This method converts from a int to an Enum type
        /// If invalid input is given then the default of this Enum is given
        /// Due to definition of Enum TEnum is a struct and so it can't be invalid nor null
        /// </summary>  
        /// <param name="inputInt">Integer to convert from</param>  
        /// <returns>Corresponding Enum type(Or default of this Enum type if input is invalid)</returns> 
        public static TEnum Parse<TEnum>(int inputInt) where TEnum : struct
        {
            Type enumType = typeof(TEnum);

            // A TEnum that is not an enum gives default(TEnum) instead of throwing.
            if (!enumType.IsEnum)
                return default(TEnum);

            try
            {
                // The cast to int in foreach throws for an enum whose underlying type is not int;
                // the catch turns that into default(TEnum).
                foreach (int val in Enum.GetValues(enumType))
                {
                    if (val == inputInt)
                    {
                        return (TEnum)Enum.ToObject(enumType, val);
                    }
                }

                // An integer that matches no defined member also gives default(TEnum), so it
                // cannot be told apart from a genuine value of 0.
                return default(TEnum);
            }

            catch
            {
                return default(TEnum);
            }
        }
    }
}
