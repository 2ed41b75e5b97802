/*
 * Writes family metadata into a Lucene index that Search queries. BeginIndex opens an IndexWriter,
 * AddIndex adds one document per family, and EndIndex optimizes and closes the writer, so calls
 * must follow that order. AddIndex without an open writer throws ArgumentNullException from
 * IndexFamily. Each document stores id, display name, file path and flags without indexing them,
 * plus one tokenized Content field, which is what Search matches against. IsLuceneKeyWord is also
 * used by Search to drop the words and, or and not from queries.
 */
using WelmeRen.Core.AssetService.Objects;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WelmeRen.Core.AssetService.Utility
{
    public class Index
    {
        public void BeginIndex(bool overwrite, DirectoryInfo indexDirInfo)
        {
            // When overwrite is true, a new index is created in place of any existing one; when
            // false, documents are appended to the existing index. This overload uses the
            // parameterless StandardAnalyzer constructor.
            Lucene.Net.Store.Directory indexDir = FSDirectory.GetDirectory(indexDirInfo, overwrite);
            Analyzer analyzer = new StandardAnalyzer();
            this.m_indexWriter = new IndexWriter(indexDir, analyzer, overwrite);
        }

        public void BeginIndex(bool overwrite, String indexDirectory)
        {
            // A null or empty path falls back to AssetConfiguration.SystemIndexLocation.
            DirectoryInfo indexDirInfo = AssetConfiguration.SystemIndexLocation;
            if (!String.IsNullOrEmpty(indexDirectory))
            {
                indexDirInfo = new DirectoryInfo(indexDirectory);
            }
            Lucene.Net.Store.Directory indexDir = FSDirectory.GetDirectory(indexDirInfo, overwrite);
            Analyzer analyzer = new StandardAnalyzer(Lucene.Net.Util.Version.LUCENE_29);
            this.m_indexWriter = new IndexWriter(indexDir, analyzer, overwrite);
        }

        public void AddIndex(String familyFilePath)
        {
            var family = FamilySerializer.LoadFromFamilyXml(familyFilePath);
            // Files for which FamilySerializer returns null are skipped silently.
            if (family != null)
            {
                IndexFamily(family, m_indexWriter);
            }
        }

        public void AddIndex(Family family)
        {
            IndexFamily(family, m_indexWriter);
        }

        public void EndIndex()
        {
            // Optimize merges segments before Close. Nulling the writer means AddIndex throws
            // until BeginIndex is called again.
            m_indexWriter.Optimize();
            m_indexWriter.Close();
            m_indexWriter = null;
        }

        private static void IndexFamily(Family family, IndexWriter indexWriter)
        {
            if (indexWriter == null)
            {
                throw new ArgumentNullException("indexWriter");
            }
            Document document = new Document();

            // Store.YES with Index.NO makes a field readable from search hits but not searchable;
            // Content is the only searchable field.
            Field fldId = new Field(Search.FieldId, family.Id.ToString(),
                Field.Store.YES, Field.Index.NO);
            document.Add(fldId);

            Field fieldDisplayName = new Field(Search.FieldDisplayName, family.DisplayName,
                  Field.Store.YES, Field.Index.NO);
            document.Add(fieldDisplayName);

            Field fieldFilePath = new Field(Search.FieldFilePath, family.FilePath,
                Field.Store.YES, Field.Index.NO);
            document.Add(fieldFilePath);

            // Example: PropertiesFullText "Width(mm)" and DisplayName "Door_Single" give " Width
            // mm Door_Single " + " Door_Single", and the underscore branch then appends " Door
            // Single".
            var strIndexKeys = GetFormattedIndexString(family.PropertiesFullText + " " + family.DisplayName) +
                            " " + family.DisplayName;
            if (family.DisplayName.Contains('_'))
            {
                var tmpArry = family.DisplayName.Split(new char[] {'_'});
                var displaynameText = String.Join(" ", tmpArry);   //为_连接的中英文拆分

                strIndexKeys +=  " " + displaynameText;

            }
            Field fieldContent = new Field(Search.FieldContent, strIndexKeys,
                Field.Store.YES, Field.Index.TOKENIZED);
            document.Add(fieldContent);


            // Flags are written as invariant-culture integer text, which Search parses back with
            // Int32.Parse under the same culture.
            var strFlags = family.NumericFlags.ToString(CultureInfo.InvariantCulture);
            Field fieldFlags = new Field(Search.FieldFlags, strFlags,
                Field.Store.YES, Field.Index.NO);
            document.Add(fieldFlags);

            indexWriter.AddDocument(document);
        }
        private static char[] SplitChars
        {
            get { return splitValue; }
        }
        /// <summary>
        /// 将输入的字符串由分割字符（空格、-、+、(、)）进行分割，然后每个分割后的字符串间加一个空格，最后的符串前后再加一个空格
        /// 针对一个字：如 输入"a", 输出" a "
        /// </summary>
        private static string GetFormattedIndexString(string input)
        {
            string formattedString = " " + input + " ";

            string[] arrays = formattedString.Split(SplitChars);

            String strKeys = formattedString;
            // String.Split always returns at least one element, so this branch always runs. For
            // example, "(a-b)" becomes " a b ".
            if (arrays.Length != 0)
            {
                strKeys = " ";
                for (int i = 0, length = arrays.Length; i < length; i++)
                {
                    var strTemp = arrays[i].Trim();
                    if (strTemp.Length > 0)
                    {
                        strKeys += strTemp + " ";
                    }
                }
            }
            return strKeys;
        }

        public static Boolean IsLuceneKeyWord(string strKey)
        {
            // Only an exact match, ignoring case, counts: "AND" is a keyword, "andy" is not.
            return luceneKeyWords.Any(keyword => keyword.Equals(strKey, StringComparison.OrdinalIgnoreCase));
        }
        
        private static String[] luceneKeyWords = new String[] { "and", "or", "not" };
        private static char[] splitValue = new[] { ' ', '-', '+', '(', ')' };
        private IndexWriter m_indexWriter;
    }
}
