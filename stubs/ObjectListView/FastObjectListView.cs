// Stand-in for ObjectListView's FastObjectListView and OLVColumn (namespace BrightIdeasSoftware, not
// served): a ListView in details view whose rows are objects; each OLVColumn shows the member of each
// object named by its AspectName.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    /// <summary>
    /// Each row's object sits in its item's Tag, and each OLVColumn's cell shows that object's
    /// property or field named by AspectName.
    /// </summary>
    public class OLVColumn : ColumnHeader
    {
        public OLVColumn(string title, string aspectName)
        {
            Text = title;
            AspectName = aspectName;
        }

        public string AspectName { get; set; }

        internal string GetText(object row)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            // A dotted AspectName gives empty text here, unlike ObjectListView, which follows the
            // chain.
            object value = row.GetType().GetProperty(AspectName, flags)?.GetValue(row) ?? row.GetType().GetField(AspectName, flags)?.GetValue(row);
            return Convert.ToString(value);
        }
    }

    public class FastObjectListView : ListView
    {
        public FastObjectListView()
        {
            View = View.Details;
            FullRowSelect = true;
            MultiSelect = false;
            HideSelection = false;
        }

        public object SelectedObject => SelectedItems.Count > 0 ? SelectedItems[0].Tag : null;

        public void AddObject(object row)
        {
            var item = new ListViewItem(Columns.Cast<ColumnHeader>().Select(c => (c as OLVColumn)?.GetText(row) ?? "").ToArray()) { Tag = row };
            Items.Add(item);
        }

        public void AddObjects(ICollection rows)
        {
            BeginUpdate();
            foreach (object row in rows)
            {
                AddObject(row);
            }
            EndUpdate();
        }

        public void ClearObjects()
        {
            Items.Clear();
        }
    }
}
