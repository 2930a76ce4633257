// Stand-in for the third-party LogicNP ShComboBox shell location combo box (LogicNP.ShComboBoxControl,
// not on NuGet): a plain WinForms ComboBox that shows the folder selected in a linked FolderView
// (and its ancestors), lets the user pick one of them, and takes extra items from its host.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LogicNP.FolderViewControl;

namespace LogicNP.ShComboBoxControl
{
    public enum BorderStyles { None, FixedSingle, Fixed3D }

    public delegate void SelectionChangedHandler(object sender, EventArgs e);

    /// <summary>One entry: a folder of the linked tree, or an item the host added.</summary>
    public class ShComboItem
    {
        public ShComboItem(string text, FOVTreeNode node = null)
        {
            Text = text;
            Node = node;
        }

        public string Text { get; set; }
        public FOVTreeNode Node { get; private set; }
        public override string ToString() { return Text; }
    }

    public class ShComboBox : ComboBox
    {
        private FolderView _folderView;
        private readonly List<ShComboItem> _customItems = new List<ShComboItem>();
        private bool _filling;

        public ShComboBox()
        {
            DropDownStyle = ComboBoxStyle.DropDown;
        }

        public event SelectionChangedHandler SelectionChanged;

        public BorderStyles BorderStyle { get; set; }

        /// <summary>The tree whose selected folder the box shows; picking an entry selects it there.</summary>
        public FolderView FolderView
        {
            get { return _folderView; }
            set
            {
                if (_folderView != null) _folderView.AfterSelect -= FolderView_AfterSelect;
                _folderView = value;
                if (_folderView != null) _folderView.AfterSelect += FolderView_AfterSelect;
            }
        }

        public new ShComboItem SelectedItem
        {
            get { return base.SelectedItem as ShComboItem; }
            set { base.SelectedItem = value; }
        }

        /// <summary>Adds an item of the host's own, kept after the tree's folders.</summary>
        public ShComboItem AddCustomItem(string text)
        {
            ShComboItem item = new ShComboItem(text);
            _customItems.Add(item);
            Items.Add(item);
            return item;
        }

        private void FolderView_AfterSelect(object sender, FolderViewEventArgs e)
        {
            if (e.Node == null || e.Node.IsCustom()) return;
            _filling = true;
            try
            {
                Items.Clear();
                List<ShComboItem> chain = new List<ShComboItem>();
                for (FOVTreeNode n = e.Node; n != null; n = n.Parent)
                    chain.Insert(0, new ShComboItem(n.Path.StartsWith("::") || n.Path.Length == 0 ? n.Text : n.Path, n));
                foreach (ShComboItem item in chain) Items.Add(item);
                foreach (ShComboItem item in _customItems) Items.Add(item);
                base.SelectedItem = chain[chain.Count - 1];
            }
            finally
            {
                _filling = false;
            }
            if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>A folder picked by the user is selected in the tree; every pick raises SelectionChanged.</summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (_filling) return;
            ShComboItem item = SelectedItem;
            if (item != null && item.Node != null && _folderView != null && _folderView.SelectedNode != item.Node)
                _folderView.SelectedNode = item.Node;
            if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
        }
    }
}
