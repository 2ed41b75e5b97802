/*
 * Builds a Lucene index from family XML files. The order is BeginIndex to open a writer, then
 * AddIndex for each file to add one document, then EndIndex to optimize and close. The writer is
 * held in m_indexWriter, so AddIndex before BeginIndex or after EndIndex throws
 * ArgumentNullException. The static split helpers break search keys into terms: text that contains
 * any character above 255 is split one character at a time, and other text is split on spaces,
 * '-', '+', '(' and ')'.
 */
using WelmeRen.Core.Misc;
using WelmeRen.Core.Objects.CodeAnnotation.Markers;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using Directory = Lucene.Net.Store.Directory;

namespace WelmeRen.Web.Storage.IO
{
	internal class Index
	{
		// The fields in the Lucene database
		static string FieldId = "ID";
		static string FieldDisplayName = "DisplayName";
		static string FieldFilePath = "FilePath";
		static string FieldContent = "Content";

		/// <summary>
		/// This is null except between BeginIndex and EndIndex.
		/// </summary>
		private IndexWriter m_indexWriter;

		[SupportedOS(OS.Windows)]
		public void BeginIndex(bool overwrite, System.IO.DirectoryInfo indexDirInfo)
		{
			var dirInfo = indexDirInfo;
			// overwrite is passed as the create flag both here and to IndexWriter, so true starts
			// a new index and false adds to the existing one.
			Directory dir = FSDirectory.GetDirectory(dirInfo, overwrite);

			Analyzer analyzer = new StandardAnalyzer();
			m_indexWriter = new IndexWriter(dir, analyzer, overwrite);
		}

		[SupportedOS(OS.Windows)]
		public void BeginIndex(bool overwrite, string indexDirectory)
		{
			if (string.IsNullOrEmpty(indexDirectory))
				throw new ArgumentNullException("indexDirectory");

			var dirInfo = new System.IO.DirectoryInfo(indexDirectory);
			Directory dir = FSDirectory.GetDirectory(dirInfo, overwrite);

			Analyzer analyzer = new StandardAnalyzer();
			m_indexWriter = new IndexWriter(dir, analyzer, overwrite);
		}

		public void AddIndex(string familyFilePath)
		{
			IndexFamily(familyFilePath, m_indexWriter);
		}

		public void EndIndex()
		{
			// Optimize merges the index segments before the writer is closed and released.
			m_indexWriter.Optimize();
			m_indexWriter.Close();
			m_indexWriter = null;
		}

		[SupportedOS(OS.Windows)]
		private static void IndexFamily(string familyFilePath, IndexWriter indexWriter)
		{
			if (indexWriter == null)
				throw new ArgumentNullException("indexWriter");

			if (!System.IO.File.Exists(familyFilePath))
				throw new System.IO.IOException("Family file path doesn't exist.");

			string id, displayName;
			Dictionary<string, string> dicProperties = new Dictionary<string, string>();
			//read portal, revit family properties
			using (var reader = System.Xml.XmlReader.Create(familyFilePath))
			{
				System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
				xmldoc.Load(reader);

				var familyNode = xmldoc["Family"];
				id = familyNode.Attributes["ID"].Value;
				displayName = familyNode["DisplayName"].InnerText;

				var properties = familyNode["Properties"];
				foreach (System.Xml.XmlNode item in properties.ChildNodes)
				{
					dicProperties.Add(item.Name, item.InnerText);
				}
			}

			Document doc = new Document();
			Field f_Id = new Field(FieldId, id, Field.Store.YES, Field.Index.NO);
			doc.Add(f_Id);
			Field f_DisplayName = new Field(FieldDisplayName, displayName, Field.Store.YES, Field.Index.NO);
			doc.Add(f_DisplayName);
			Field f_FilePath = new Field(FieldFilePath, familyFilePath, Field.Store.YES, Field.Index.NO);
			doc.Add(f_FilePath);

			//assemble content string
			var contentSb = new System.Text.StringBuilder();
			string strContent = string.Empty;
			// Joins the trimmed, non-empty property values with single spaces, then appends the
			// display name. Example: " red ", "" and "steel" with "Door" give "red steel Door".
			// With no properties the result is " Door".
			foreach (var p in dicProperties)
			{
				var val = p.Value.Trim();
				if (val.Length > 0)
				{
					if (contentSb.Length > 0) contentSb.Append(" ");
					contentSb.Append(val);
				}
				strContent = contentSb.ToString();
			}
			string content = strContent + " " + displayName;
			string strIndex = GetFormattedIndexString(content);
			Field f_Content = new Field(FieldContent, strIndex, Field.Store.YES, Field.Index.TOKENIZED);
			doc.Add(f_Content);

			indexWriter.AddDocument(doc);
		}

		#region Split

		static char[] splitValue = new char[] { ' ', '-', '+', '(', ')' };
		private static char[] SplitChars
		{
			get { return splitValue; }
		}

		/// <summary>
		/// Pads the input, splits it on the separator characters, and rebuilds it from the
		/// non-empty terms, each followed by a space after a leading space. Example: "Door-Frame
		/// (2)" becomes " Door Frame 2 ". Split always returns at least one element, so the rebuild
		/// always runs.
		/// </summary>
		private static string GetFormattedIndexString(string input)
		{
			string input_temp = " " + input + " ";
			var split = input_temp.Split(SplitChars);
			string strGet = input_temp;

			if (split.Length > 0)
			{
				strGet = " ";
				var len = split.Length;

				for (var i = 0; i < len; i++)
				{
					var strvalue = split[i].Trim();
					if (strvalue.Length > 0)
						strGet = strGet + strvalue + " ";
				}
			}
			return strGet;
		}

		private static bool IsEnglishString(string key)
		{
			// Empty or null input throws, which also makes IsLuceneKeyWord and SplitKeyToArray
			// throw for empty keys.
			if (string.IsNullOrEmpty(key))
				throw new ArgumentNullException("key");

			bool _blnIsEnglishString = true;
			var _array = key.ToCharArray();
			foreach (var c in _array)
			{
				// Any character above 255 makes the whole string count as non-English.
				if (c > 255)
				{
					_blnIsEnglishString = false;
					break;
				}
			}
			return _blnIsEnglishString;
		}

		// The following key words cannot be separated.
		static string[] luceneKeyWords = new string[3] { "and", "or", "not" };
		public static bool IsLuceneKeyWord(string strKey)
		{
			if (!IsEnglishString(strKey))
				return false;

			// Matches "and", "or" or "not" regardless of case.
			return luceneKeyWords.Any(keyword => keyword.Equals(strKey, StringComparison.OrdinalIgnoreCase));
		}

		public static string[] SplitKeyToArray(string key)
		{
			if (string.IsNullOrEmpty(key))
				throw new ArgumentNullException("key");

			string[] keys = null;
			// Non-English keys become one term per character, spaces included. English keys are
			// split on the separator characters with empty pieces dropped; for example,
			// "steel-door (2)" gives "steel", "door" and "2".
			if (!IsEnglishString(key))
			{
				char[] chars = key.ToCharArray();
				keys = new string[chars.Length];
				int index = 0;
				foreach (char c in chars)
				{
					keys[index++] = c.ToString();
				}
			}
			else
			{
				keys = key.Split(SplitChars, StringSplitOptions.RemoveEmptyEntries);
			}
			return keys;
		}
		#endregion
	}
}
