/*
 * Loads an XML file into a DOM, lets a subclass rewrite it, deserializes it into the data type and
 * copies the result into a new business object. Save runs the other way, copying into a fresh data
 * object before writing it.
 */
using System;
using System.Xml;
using WelmeRen.Core.Data.Interfaces;
using WelmeRen.Utils;

namespace WelmeRen.Core.Data
{
   public class DataSerializer<TDataObject, TBusinessObject> 
      where TDataObject: new() 
      where TBusinessObject: IDataCopier<TDataObject>, new()
   {
      public TBusinessObject Load(string filePath)
      {
         XmlDocument doc = new XmlDocument();
         doc.Load(filePath);

         // Fixups run on the raw DOM before deserialization, so values rewritten here reach the
         // data object.
         ApplyFixups(doc);
         TDataObject dataObj = SerializableUtil.Load<TDataObject>(new XmlNodeReader(doc));
         IDataCopier<TDataObject> businessObj = new TBusinessObject();
         businessObj.CopyFrom(dataObj);

         return (TBusinessObject)businessObj;
      }

      public void Save(TBusinessObject obj, string filePath, SerializableUtil.XmlSettings settings)
      {
         TDataObject dataObj = new TDataObject();
         obj.CopyTo(dataObj);

         SerializableUtil.Save(dataObj, filePath, settings);
      }

      protected virtual void ApplyFixups(XmlDocument familyXmlDoc)
      {
      }

   }
}
