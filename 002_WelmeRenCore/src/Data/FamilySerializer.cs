/*
 * Specializes the generic serializer for family data by rewriting one node before deserialization.
 * When the Source category's CurrentOutputRateUnit text matches a short form such as "/hr", it is
 * replaced with a name such as "PerHour".
 */
using System.Collections.Generic;
using System.Xml;
using WelmeRen.Core.Data.AssetService.Objects;
using WelmeRen.Core.Data.Interfaces;

namespace WelmeRen.Core.Data
{
   public class FamilySerializer<TFamilyBusinessObject> : DataSerializer<FamilyData, TFamilyBusinessObject>
      where TFamilyBusinessObject : IDataCopier<FamilyData>, new()
   {
      protected override void ApplyFixups(XmlDocument familyXmlDoc)
      {
         ApplyFixup(familyXmlDoc, "/Family/SimulationProperty/Category[@Name='Source']/CurrentOutputRateUnit", GetCostRateUnitReplacements());
      }

      void ApplyFixup(XmlDocument doc, string xpath, Dictionary<string, string> replacements)
      {
         XmlNode node = doc.SelectSingleNode(xpath);
         string fixedupValue;

         // Nothing changes when the path selects no node or the text is not a known key;
         // dictionary lookup is case-sensitive, so "/HR" stays as it is.
         if (node != null && replacements.TryGetValue(node.InnerText, out fixedupValue))
            node.InnerText = fixedupValue;
      }

      private Dictionary<string, string> GetCostRateUnitReplacements()
      {
         var r = new Dictionary<string, string>();

         r["/min"] = "PerMinute";
         r["/hr"] = "PerHour";
         r["/sec"] = "PerSecond";
         r["/day"] = "PerDay";

         return r;
      }

   }
}
