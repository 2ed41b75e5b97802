using System;
using System.Linq;

namespace WelmeRen.Core.Data
{
   /// <summary>
   /// Reflection helpers for moving property values between data and business objects.
   /// </summary>
   public static class DataSerializationHelper
   {
      /// <summary>
      /// Copies all public writable properties on source and target that match the(Type of) the propertySource.
      /// Types are determined by instance member GetType calls, so propertySource should be the most-derived type
      /// the source and target, else we miss property values.
      /// </summary>
      /// <param name="propertySourceType">The most-derived type of the source and target</param>
      /// <param name="source">The source of the property values to copy to the target.</param>
      /// <param name="target">The object to receive the property values from source.</param>
      public static void CopyWritableProperties(Type propertySourceType, object source, object target)
      {
         // Only names are taken from propertySourceType; each value is then looked up again by
         // name on the actual runtime types of source and target.
         var propNames = propertySourceType.GetProperties().Where(p => p.CanWrite).Select(p => p.Name);

         var sourceType = source.GetType();
         var targetType = target.GetType();

         foreach (var propName in propNames)
         {
            var sourcePropInfo = sourceType.GetProperty(propName);
            // A property named here but missing on either runtime type gives null, and the
            // GetValue or SetValue call below then throws.
            var targetPropInfo = targetType.GetProperty(propName);
            var sourceVal = sourcePropInfo.GetValue(source, null);
            // Null source values are skipped, so the target keeps its existing value for those
            // properties rather than being cleared.
            if (sourceVal != null)
               targetPropInfo.SetValue(target, sourceVal, null);
         }
      }
   }
}
