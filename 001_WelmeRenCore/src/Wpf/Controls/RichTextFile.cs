/*
 * A RichTextBox that fills its document with RTF named by the Source property, and can open
 * clicked hyperlinks with the system shell. Each change to Source reads either a file on disk or
 * an embedded resource and replaces the whole document with it. Hyperlink clicks reach one routed
 * handler, which launches the link's NavigateUri only when OpenLinksInBrowser is true.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace WelmeRen.Core.Wpf.Controls
{
    public class RichTextFile : RichTextBox
    {
        public RichTextFile()
        {
            // Registering on the routed RequestNavigate event catches hyperlinks anywhere inside
            // the document, since they bubble up to this box.
            AddHandler(Hyperlink.RequestNavigateEvent, new RoutedEventHandler(HandleHyperlinkClick));
        }

        private void HandleHyperlinkClick(object sender, RoutedEventArgs e)
        {
            if (OpenLinksInBrowser)
            {
                
                if (e.Source is Hyperlink link)
                {
                    Process.Start(link.NavigateUri.ToString());
                    e.Handled = true;
                }
            }
        }

        public bool OpenLinksInBrowser { get; set; }

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// The callback fires only when Source changes, so the null default loads nothing until a
        /// value is set.
        /// </summary>
        static DependencyProperty SourceProperty =
        DependencyProperty.Register("Source", typeof(string), typeof(RichTextFile), new PropertyMetadata(OnSourceChanged));

        static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is RichTextFile richTextBox)
                ReadSource(richTextBox.Source, richTextBox.Document);
        }

        private static void ReadSource(string source, FlowDocument flowDocument)
        {
            Stream stream = null;
            // A path that exists on disk wins; anything else is treated as a manifest resource
            // name.
            if (File.Exists(source))
            {
                stream = new FileStream(source,
                                        FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            else
            {
                // GetExecutingAssembly is the assembly holding this control, so the resource must
                // be embedded in this library, not in the calling application; an unknown name
                // yields null and the document is left as it was.
                stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(source);
            }

            if (stream != null)
            {
                // The range spans the whole document, so loading replaces all existing content
                // rather than appending.
                TextRange range = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
                range.Load(stream, DataFormats.Rtf);
                stream.Dispose();
            }
        }
    }
}
