/*
 * Adapts Decal's list and checkbox controls to the view interfaces that MainView uses. The
 * wrappers hold the Decal controls and pass values straight through. A list row wraps the cell
 * array that Decal returns, and each cell shows its text as its only sub-value.
 */
using System;
using System.Drawing;
using Decal.Adapter.Wrappers;

namespace MyClasses.MetaViewWrappers
{
    /// <summary>
    /// The interfaces over Decal's view controls.
    /// </summary>
    internal abstract class DecalControl
        : IControl
    {
        protected DecalControl(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public bool Visible { get { return true; } }
        public string TooltipText { get; set; }

        /// <summary>
        /// Releases nothing: the Decal controls stay with the view, which MainView disposes after
        /// these wrappers.
        /// </summary>
        public void Dispose()
        {
        }
    }

    internal class DecalList
        : DecalControl, IList
    {
        private readonly ListControl m_List;

        public DecalList(string name, ListControl list)
            : base(name)
        {
            m_List = list;
        }

        public void Clear()
        {
            m_List.Rows.Clear();
        }

        public IListRow AddRow()
        {
            return new DecalListRow(m_List.Add());
        }
    }

    internal class DecalListRow
        : IListRow
    {
        private readonly ListControlCell[] m_Cells;

        public DecalListRow(ListControlCell[] cells)
        {
            m_Cells = cells;
        }

        public IListCell this[int col]
        {
            // Gives a new wrapper on each call, over the same cell; a column outside the row
            // throws IndexOutOfRangeException.
            get { return new DecalListCell(m_Cells[col]); }
        }
    }

    internal class DecalListCell
        : IListCell
    {
        private readonly ListControlCell m_Cell;

        public DecalListCell(ListControlCell cell)
        {
            m_Cell = cell;
        }

        public bool Clickable { get { return false; } }
#pragma warning disable 67 // Decal's list cells here are never clicked.
        public event dClickedList Click;
#pragma warning restore 67

        public Color Color
        {
            get { return m_Cell.Color; }
            set { m_Cell.Color = value; }
        }

        /// <summary>
        /// Decal's list cells here hold one sub-value, their text.
        /// </summary>
        public object this[int subval]
        {
            get { return m_Cell.Text; }
            // A value that is not a string throws InvalidCastException, while null is passed to
            // the cell as it is.
            set { m_Cell.Text = (string)value; }
        }
    }

    internal class DecalCheckBox
        : DecalControl, ICheckBox
    {
        private readonly CheckBoxControl m_CheckBox;

        public DecalCheckBox(string name, CheckBoxControl checkBox)
            : base(name)
        {
            m_CheckBox = checkBox;
        }

        public string Text
        {
            get { return m_CheckBox.Text; }
            set { m_CheckBox.Text = value; }
        }

        public bool Checked
        {
            get { return m_CheckBox.Checked; }
            set { m_CheckBox.Checked = value; }
        }

        public event EventHandler Change
        {
            // Handlers are attached to the Decal control itself, so their sender is that control
            // and not this wrapper; MainView's handler uses the wrapper it captured instead.
            add { m_CheckBox.Change += value; }
            remove { m_CheckBox.Change -= value; }
        }
    }
}
