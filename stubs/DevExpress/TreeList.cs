// Stands in for the third-party tree list control (DevExpress.XtraTreeList, DevExpress.XtraEditors):
// the members the vault add-in's tab calls, on a WinForms control that shows the nodes in a TreeView
// and saves and restores its column layout as an XML file.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder }
}

namespace DevExpress.XtraTreeList.Columns
{
    public enum FixedStyle { None, Left }

    public class TreeListColumn
    {
        public string Caption { get; set; }
        public string FieldName { get; set; }
        public string Name { get; set; }
        public FixedStyle Fixed { get; set; }
        public int MinWidth { get; set; }
        public int VisibleIndex { get; set; }
        public int Width { get; set; } = 75;
        public bool Visible { get; set; }
    }

    public class TreeListColumnCollection : List<TreeListColumn>
    {
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode
    {
        internal TreeListNode(object[] values, object tag) { Values = values; Tag = tag; }
        public object[] Values { get; private set; }
        public object Tag { get; set; }
        public int ImageIndex { get; set; }
        public int SelectImageIndex { get; set; }
        public List<TreeListNode> Nodes { get; } = new List<TreeListNode>();
    }
}

namespace DevExpress.XtraTreeList
{
    public class FocusedNodeChangedEventArgs : EventArgs
    {
        public FocusedNodeChangedEventArgs(TreeListNode node) { Node = node; }
        public TreeListNode Node { get; private set; }
    }

    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);

    public class TreeListOptionsSelection { public bool EnableAppearanceFocusedCell { get; set; } public bool EnableAppearanceFocusedRow { get; set; } public bool MultiSelect { get; set; } }
    public class TreeListOptionsView { public bool ShowIndicator { get; set; } }
    public class TreeListOptionsMenu { public bool EnableColumnMenu { get; set; } public bool EnableFooterMenu { get; set; } }
    public class TreeListOptionsCustomization { public bool AllowQuickHideColumns { get; set; } }
    public class TreeListOptionsNavigation { public bool UseTabKey { get; set; } }
    public class TreeListOptionsBehavior { public bool Editable { get; set; } }

    public class TreeList : Control, ISupportInitialize
    {
        private readonly TreeView _view = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly List<TreeListNode> _nodes = new List<TreeListNode>();

        public TreeList()
        {
            Controls.Add(_view);
            _view.AfterSelect += (s, e) => FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(e.Node?.Tag as TreeListNode));
        }

        public event FocusedNodeChangedEventHandler FocusedNodeChanged;
        public XtraEditors.Controls.BorderStyles BorderStyle { get; set; }
        /// <summary>
        /// These option objects only store their flags and nothing in the stub reads them, while in
        /// DevExpress they change selection, menus, navigation and editing.
        /// </summary>
        public TreeListOptionsSelection OptionsSelection { get; } = new TreeListOptionsSelection();
        public TreeListOptionsView OptionsView { get; } = new TreeListOptionsView();
        public TreeListOptionsMenu OptionsMenu { get; } = new TreeListOptionsMenu();
        public TreeListOptionsCustomization OptionsCustomization { get; } = new TreeListOptionsCustomization();
        public TreeListOptionsNavigation OptionsNavigation { get; } = new TreeListOptionsNavigation();
        public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
        public TreeListColumnCollection Columns { get; } = new TreeListColumnCollection();

        /// <summary>An ImageList of node images, picked by each node's ImageIndex.</summary>
        public object SelectImageList
        {
            get { return _view.ImageList; }
            set { _view.ImageList = value as ImageList; }
        }

        /// <summary>
        /// BeginInit and EndInit do nothing here, whereas DevExpress suspends and resumes layout
        /// and painting between them.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }

        public void ClearNodes()
        {
            _nodes.Clear();
            _view.Nodes.Clear();
        }

        /// <summary>Adds a node holding one value per column under the parent (null: a root node).</summary>
        public TreeListNode AppendNode(object nodeData, TreeListNode parentNode, object tag)
        {
            // An appended node is only kept in the node lists and does not show until ExpandAll
            // rebuilds the TreeView, unlike DevExpress, where it appears at once.
            var node = new TreeListNode(nodeData as object[] ?? new[] { nodeData }, tag);
            (parentNode == null ? _nodes : parentNode.Nodes).Add(node);
            return node;
        }

        public void ExpandAll()
        {
            _view.BeginUpdate();
            _view.Nodes.Clear();
            foreach (var node in _nodes)
                _view.Nodes.Add(ToTreeNode(node));
            _view.ExpandAll();
            _view.EndUpdate();
        }

        private TreeNode ToTreeNode(TreeListNode node)
        {
            var shown = Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).Select(c => Columns.IndexOf(c))
                               .Where(i => i < node.Values.Length).Select(i => Convert.ToString(node.Values[i]));
            // Each node shows as one line of its visible columns' values joined by " | ", not as
            // cells under column headers as in DevExpress.
            var treeNode = new TreeNode(string.Join(" | ", shown)) { Tag = node, ImageIndex = node.ImageIndex, SelectedImageIndex = node.SelectImageIndex };
            foreach (var child in node.Nodes)
                treeNode.Nodes.Add(ToTreeNode(child));
            return treeNode;
        }

        /// <summary>Writes the columns' layout (visibility, order, width, pinning) to an XML file.</summary>
        public void SaveLayoutToXml(string xmlFile)
        {
            // Writes the stub's own small XML format, not the layout format DevExpress saves, so
            // files from one cannot be restored by the other.
            new XElement("TreeListLayout", Columns.Select(c => new XElement("Column",
                new XAttribute("Name", c.Name ?? string.Empty), new XAttribute("Visible", c.Visible), new XAttribute("VisibleIndex", c.VisibleIndex),
                new XAttribute("Width", c.Width), new XAttribute("Fixed", c.Fixed)))).Save(xmlFile);
        }

        /// <summary>Applies a layout written by SaveLayoutToXml to the columns of the same names.</summary>
        public void RestoreLayoutFromXml(string xmlFile)
        {
            foreach (var element in XElement.Load(xmlFile).Elements("Column"))
            {
                var column = Columns.FirstOrDefault(c => c.Name == (string)element.Attribute("Name"));
                if (column == null)
                    continue;
                column.Visible = (bool)element.Attribute("Visible");
                column.VisibleIndex = (int)element.Attribute("VisibleIndex");
                column.Width = (int)element.Attribute("Width");
                column.Fixed = (FixedStyle)Enum.Parse(typeof(FixedStyle), (string)element.Attribute("Fixed"));
            }
        }
    }
}
