using System;
using System.Collections.Generic;

namespace MyClasses.MetaViewWrappers
{

    #region IList

    /// <summary>
    /// A list of rows, each holding one cell a column
    /// </summary>
    internal interface IList
        : IControl
    {
        void Clear();
        IListRow AddRow();
    }

    internal interface IListCell
    {
        bool Clickable { get; }
        event dClickedList Click;
        System.Drawing.Color Color { get; set; }
        /// <summary>
        /// The index is the sub-value of the cell; 0 is its text.
        /// </summary>
        object this[int subval] { get; set; }
    }

    /// <summary>
    /// Provide access to the cells in a row
    /// </summary>
    internal interface IListRow
    {
        /// <summary>
        /// The index is the column number within this row.
        /// </summary>
        IListCell this[int col] { get; }
    }

    /// <summary>
    /// Handlers receive the row and column index of the clicked cell.
    /// </summary>
    internal delegate void dClickedList(object sender, int row, int col);
    #endregion

    #region IControl
    /// <summary>
    /// Base interface for all controls
    /// </summary>
    internal interface IControl
        : IDisposable
    {
        /// <summary>
        /// Every control is IDisposable, so whoever holds one should dispose it when done. Name and
        /// Visible are read-only here; only TooltipText can be set.
        /// </summary>
        string Name { get; }
        bool Visible { get; }

        string TooltipText { get; set; }
    }

    #endregion

    #region IButton
    /// <summary>
    /// IButton
    /// </summary>
    internal interface IButton
        : IControl
    {
        string Text { get; set; }
        event EventHandler Hit;
    }
    #endregion

    #region ICheckBox
    internal interface ICheckBox
        : IControl
    {
        string Text { get; set; }
        bool Checked { get; set; }
        event EventHandler Change;
    }
    #endregion

    #region ComboIndexer
    /// <summary>
    /// Provide convenience accessor/setter to combobox items ***plugin specific***
    /// </summary>
    internal interface IComboIndexer
    {
        /// <summary>
        /// Reads and writes item text by its position in the combo box.
        /// </summary>
        string this[int index] { get; set; }
    }

    #endregion

    #region INotebook
    internal interface INotebook
        : IControl
    {
        event EventHandler Change;
        int ActiveTab { get; set; }
    }

    #endregion

    #region IProgressBar
    internal interface IProgressBar
        : IControl
    {
        int Position { get; set; }
        string PreText { get; set; }
    }

    #endregion

    #region ISlider
    internal interface ISlider
        : IControl
    {
        int Position { get; set; }
        event EventHandler Change;
    }

    #endregion

    #region IStaticText
    internal interface IStaticText
        : IControl
    {
        string Text { get; set; }
        event EventHandler Click;
    }
    #endregion

    #region ITextBox
    internal interface ITextBox
        : IControl
    {
        string Text { get; set; }
        event EventHandler Change;
        event EventHandler End;
    }

    #endregion
}
