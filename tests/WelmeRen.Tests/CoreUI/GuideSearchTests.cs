/*
 * Tests the help window's local HTML search over a guide folder the constructor writes into a
 * per-instance temp folder. The folder holds three English pages and one root page tagged in upper
 * case, and Dispose deletes it all. Search returns the matched file names sorted, so the
 * assertions don't depend on file enumeration order. The tests cover case-insensitive matching,
 * terms that must all be present, exclusion and quoted phrases, and excerpts bolded around the
 * first hit. The last test drives GuideWindow through reflection to check the results page it
 * writes to the factory temp folder and deletes on close.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using WelmeRen.Core.Guidance;
using WelmeRen.Core.Misc;
using Xunit;

namespace WelmeRen.Tests.CoreUI
{
    /// <summary>
    /// The help window's local search over a small guide folder the test writes.
    /// </summary>
    public class GuideSearchTests : IDisposable
    {
        private readonly DirectoryInfo m_guide;

        public GuideSearchTests()
        {
            // A GUID subfolder keeps each test instance's guide apart from the others'.
            m_guide = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "GuideSearchTests", Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(Path.Combine(m_guide.FullName, "en"));
            Write("en/home.htm", "<html><head><title>Home</title></head><body><h1>Welcome</h1><p>Place assets on the layout.</p></body></html>");
            Write("en/conveyor.html", "<html><body><p>A conveyor belt moves parts between stations.</p></body></html>");
            Write("en/roller.htm", "<html><body><p>A roller conveyor has no belt.</p></body></html>");
            // This page contains "conveyor" but only inside upper-case BODY tags, and the conveyor
            // searches below never return it.
            Write("notes.htm", "<html><BODY><p>conveyor notes without a lower-case body tag</p></BODY></html>");
        }

        public void Dispose()
        {
            m_guide.Delete(true);
        }

        private void Write(string relativePath, string text)
        {
            File.WriteAllText(Path.Combine(m_guide.FullName, relativePath), text);
        }

        private string[] Search(string text)
        {
            return new HtmlFileSearch(m_guide).DoSearch(text).Select(r => r.File.Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void SearchFindsEveryPageHoldingTheTermsWithTheFirstHitInBold()
        {
            // The query's capital C still matches, and the excerpt bolds the word as the page
            // spells it, with the HTML tags removed.
            var results = new HtmlFileSearch(m_guide).DoSearch("Conveyor").OrderBy(r => r.File.Name).ToList();

            Assert.Equal(new[] { "conveyor.html", "roller.htm" }, results.Select(r => r.File.Name));
            Assert.Equal("A <b>conveyor</b> belt moves parts between stations.", results[0].Excerpt);
        }

        [Fact]
        public void TermsAreAndedAMinusExcludesAndQuotesKeepAPhrase()
        {
            // Both pages hold both words (the roller page says "no belt"), so terms match anywhere
            // in the text.
            Assert.Equal(new[] { "conveyor.html", "roller.htm" }, Search("conveyor belt"));
            // "-moves" removes the page that contains "moves".
            Assert.Equal(new[] { "roller.htm" }, Search("conveyor -moves"));
            // Only conveyor.html has the two words side by side.
            Assert.Equal(new[] { "conveyor.html" }, Search("\"conveyor belt\""));
            Assert.Empty(Search("conveyor crane"));
            // A term found nowhere, or an empty query, returns no pages.
            Assert.Empty(Search(""));
        }

        [Fact]
        public void ALongPageGivesAnExcerptAroundTheHitCutAtSpaces()
        {
            // Sixty "word"s joined by spaces make 299 characters on each side of "crane", so a
            // full page would exceed the 200-character limit and the excerpt must be cut. Both
            // ends then fall on whole words.
            string filler = string.Join(" ", Enumerable.Repeat("word", 60));
            Write("en/long.htm", "<html><body><p>" + filler + " crane " + filler + "</p></body></html>");

            var excerpt = new HtmlFileSearch(m_guide).DoSearch("crane").Single().Excerpt;

            Assert.Contains("<b>crane</b>", excerpt);
            Assert.True(excerpt.Length < 200, excerpt);
            Assert.StartsWith("word", excerpt);
            Assert.EndsWith("word", excerpt);
        }

        private static object Get(object target, string property, params object[] index)
        {
            var types = index.Select(i => i.GetType()).ToArray();
            // Passing the index argument types selects an indexer overload. For example, "Item"
            // with a string reaches the item collection's name indexer.
            return target.GetType().GetProperty(property, types).GetValue(target, index);
        }

        private static void Call(object target, string method)
        {
            // Type.EmptyTypes picks the parameterless overload, so overloaded names such as Show
            // resolve to a single method.
            target.GetType().GetMethod(method, Type.EmptyTypes).Invoke(target, null);
        }

        [Fact]
        public void TheGuideWindowWritesAResultsPageLinkingTheMatchesAndRemovesItOnClose()
        {
            // The tests don't reference WinForms: the window is driven through reflection.
            string searchFolder = Path.Combine(PathUtilities.GetFactoryTempPath(), "GuideSearch");
            // The window type is looked up by name in the search class's assembly. The cast to
            // IDisposable lets using dispose it.
            var window = (IDisposable)Activator.CreateInstance(typeof(HtmlFileSearch).Assembly.GetType("WelmeRen.Core.Guidance.GuideWindow"));
            using (window)
            {
                Call(window, "Show");
                // The results link pages of this guide folder, so the window's search starts from
                // the home page it is given here.
                window.GetType().GetProperty("HomePage").SetValue(window, new Uri(Path.Combine(m_guide.FullName, "en", "home.htm")));
                // The search controls are the items of the toolbar found by its type name among
                // the window's controls.
                var toolStrip = ((IEnumerable)Get(window, "Controls")).Cast<object>().Single(c => c.GetType().Name == "ToolStripEx");
                var items = Get(toolStrip, "Items");
                var searchBox = Get(items, "Item", "searchTextBox");
                searchBox.GetType().GetProperty("Text").SetValue(searchBox, "belt");
                Call(Get(items, "Item", "searchButton"), "PerformClick");

                // Single requires that exactly one results page was written.
                var page = new DirectoryInfo(searchFolder).GetFiles("*.htm").Single();
                string text = File.ReadAllText(page.FullName);
                // Each result links the page's full path, and the link text is the excerpt with
                // the hit in bold.
                Assert.Contains(Path.Combine(m_guide.FullName, "en", "conveyor.html") + "\">A conveyor <b>belt</b>", text);
                Assert.Contains("roller.htm", text);

                Call(window, "Close");
                // Closing the window deletes the results page it wrote.
                Assert.Empty(new DirectoryInfo(searchFolder).GetFiles("*.htm"));
            }
        }
    }
}
