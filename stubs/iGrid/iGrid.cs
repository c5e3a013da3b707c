// Stands in for the 10Tec iGrid control, built on DataGridView.
// Only the members the settings form uses are here. Columns are found by key (the column Name),
// so iGrid.Cells[row, key] and iGRow.Cells[key] are plain DataGridViewCells.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace TenTec.Windows.iGridLib
{
    /// <summary>The values match DataGridViewContentAlignment, so one casts to the other.</summary>
    public enum iGContentAlignment
    {
        MiddleLeft = DataGridViewContentAlignment.MiddleLeft,
        MiddleCenter = DataGridViewContentAlignment.MiddleCenter,
    }

    public delegate void iGCellDoubleClickEventHandler(object sender, iGCellDoubleClickEventArgs e);

    public class iGCellDoubleClickEventArgs : EventArgs
    {
        public iGCellDoubleClickEventArgs(int rowIndex) { RowIndex = rowIndex; }
        public int RowIndex { get; }
    }

    /// <summary>A cell style; a column's style writes through to that column's cells.</summary>
    public class iGCellStyle
    {
        internal readonly DataGridViewCellStyle Style;
        public iGCellStyle(bool unused) : this(new DataGridViewCellStyle()) { }
        internal iGCellStyle(DataGridViewCellStyle style) { Style = style; }

        public iGContentAlignment TextAlign
        {
            get => Style.Alignment == DataGridViewContentAlignment.MiddleCenter ? iGContentAlignment.MiddleCenter : iGContentAlignment.MiddleLeft;
            set => Style.Alignment = (DataGridViewContentAlignment)value;
        }
    }

    /// <summary>Column header style. Kept for the designer lines; it sets nothing.</summary>
    public class iGColHdrStyle
    {
        public iGColHdrStyle(bool unused) { }
    }

    public class iGDefaultCol
    {
        public iGCellStyle CellStyle { get; set; } = new iGCellStyle(true);
        public iGColHdrStyle ColHdrStyle { get; set; } = new iGColHdrStyle(true);
    }

    public class iGDefaultRow
    {
        private readonly DataGridView _grid;
        internal iGDefaultRow(DataGridView grid) { _grid = grid; }
        /// <summary>The height of rows added from now on.</summary>
        public int Height { get => _grid.RowTemplate.Height; set => _grid.RowTemplate.Height = value; }
        public int NormalCellHeight { get; set; }
    }

    public class iGDefaultAutoGroupRow
    {
        public int Height { get; set; }
    }

    public class iGHeader
    {
        private readonly DataGridView _grid;
        internal iGHeader(DataGridView grid) { _grid = grid; }
        public int Height { get => _grid.ColumnHeadersHeight; set => _grid.ColumnHeadersHeight = value; }
    }

    public class iGCol
    {
        internal iGCol(DataGridViewColumn col) { Column = col; CellStyle = new iGCellStyle(col.DefaultCellStyle); }
        internal DataGridViewColumn Column { get; }
        public bool Visible { get => Column.Visible; set => Column.Visible = value; }
        public int Width { get => Column.Width; set => Column.Width = value; }
        public iGCellStyle CellStyle { get; }
    }

    public class iGColCollection
    {
        private readonly iGrid _grid;
        internal iGColCollection(iGrid grid) { _grid = grid; }

        public iGCol Add(string key, string text)
        {
            var col = new DataGridViewTextBoxColumn { Name = key, HeaderText = text, SortMode = DataGridViewColumnSortMode.NotSortable };
            col.DefaultCellStyle.Alignment = _grid.DefaultCol.CellStyle?.Style.Alignment ?? DataGridViewContentAlignment.NotSet;
            _grid.Columns.Add(col);
            return new iGCol(col);
        }
    }

    /// <summary>A row. A hidden row leaves the view but stays in Rows.</summary>
    public class iGRow
    {
        internal iGRow(DataGridViewRow row) { Row = row; }
        internal DataGridViewRow Row { get; }
        public DataGridViewCellCollection Cells => Row.Cells;

        public bool Visible
        {
            get => Row.Visible;
            set
            {
                if (Row.Visible == value) return;
                if (!value && Row.DataGridView is iGrid grid) grid.LeaveRow(Row);
                Row.Visible = value;
            }
        }
    }

    public class iGRowCollection : IEnumerable<iGRow>
    {
        private readonly iGrid _grid;
        internal iGRowCollection(iGrid grid) { _grid = grid; }
        private DataGridViewRowCollection Base => _grid.BaseRows;
        public int Count => Base.Count;
        public iGRow this[int index] => new iGRow(Base[index]);

        public iGRow Add()
        {
            var row = Base[Base.Add()];
            row.Height = _grid.RowTemplate.Height;
            return new iGRow(row);
        }

        public IEnumerator<iGRow> GetEnumerator()
        {
            for (int i = 0; i < Base.Count; i++) yield return new iGRow(Base[i]);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class iGCellCollection
    {
        private readonly iGrid _grid;
        internal iGCellCollection(iGrid grid) { _grid = grid; }
        public DataGridViewCell this[int rowIndex, string colKey] => _grid.BaseRows[rowIndex].Cells[colKey];
    }

    public class iGrid : DataGridView
    {
        public iGrid()
        {
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            RowHeadersVisible = false;
            MultiSelect = false;
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            Rows = new iGRowCollection(this);
            Cols = new iGColCollection(this);
            Cells = new iGCellCollection(this);
            DefaultRow = new iGDefaultRow(this);
            Header = new iGHeader(this);
        }

        internal DataGridViewRowCollection BaseRows => base.Rows;

        public new iGRowCollection Rows { get; }
        public iGColCollection Cols { get; }
        public iGCellCollection Cells { get; }
        public iGDefaultRow DefaultRow { get; }
        public iGDefaultAutoGroupRow DefaultAutoGroupRow { get; } = new iGDefaultAutoGroupRow();
        public iGDefaultCol DefaultCol { get; } = new iGDefaultCol();
        public iGHeader Header { get; }

        /// <summary>True selects whole rows; false selects and edits single cells.</summary>
        public bool RowMode
        {
            get => SelectionMode == DataGridViewSelectionMode.FullRowSelect;
            set => SelectionMode = value ? DataGridViewSelectionMode.FullRowSelect : DataGridViewSelectionMode.CellSelect;
        }

        /// <summary>The visible rows that hold a selected cell (in cell mode, the row of the selected cell).</summary>
        public new IReadOnlyList<iGRow> SelectedRows =>
            base.SelectedRows.Cast<DataGridViewRow>()
                .Concat(SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningRow))
                .Where(r => r != null && r.Index >= 0 && r.Visible)
                .Distinct().OrderBy(r => r.Index)
                .Select(r => new iGRow(r)).ToList();

        public new event iGCellDoubleClickEventHandler CellDoubleClick;

        protected override void OnCellDoubleClick(DataGridViewCellEventArgs e)
        {
            base.OnCellDoubleClick(e);
            if (e.RowIndex >= 0) CellDoubleClick?.Invoke(this, new iGCellDoubleClickEventArgs(e.RowIndex));
        }

        /// <summary>Cells and headers use the grid's font (Mono does not pass it on by itself).</summary>
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            DefaultCellStyle.Font = Font;
            ColumnHeadersDefaultCellStyle.Font = Font;
        }

        /// <summary>A pending edit is committed when focus moves elsewhere, e.g. to a Save button.</summary>
        protected override void OnLeave(EventArgs e)
        {
            CommitEdit();
            base.OnLeave(e);
        }

        /// <summary>
        /// A click gives the grid the keyboard. Under Mono, focus can stay on the hidden editor
        /// after an edit is cancelled (Escape), and typing then goes nowhere.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!IsCurrentCellInEditMode && !Focused) Focus();
        }

        protected override void OnEditingControlShowing(DataGridViewEditingControlShowingEventArgs e)
        {
            base.OnEditingControlShowing(e);
            e.Control.LostFocus -= EditingControlLostFocus;
            e.Control.LostFocus += EditingControlLostFocus;
        }

        private void EditingControlLostFocus(object sender, EventArgs e)
        {
            // Focus moving back into the grid itself is ordinary cell navigation.
            if (!ContainsFocus) CommitEdit();
        }

        private void CommitEdit()
        {
            if (IsCurrentCellInEditMode) EndEdit();
        }

        /// <summary>
        /// Before a row is hidden, the current cell and selection move off it: a grid may not
        /// hide the row that holds its current cell.
        /// </summary>
        internal void LeaveRow(DataGridViewRow row)
        {
            CommitEdit();
            if (CurrentCell != null && CurrentCell.RowIndex == row.Index)
            {
                var next = base.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r.Index != row.Index && r.Visible);
                var col = Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.Visible);
                CurrentCell = next != null && col != null ? next.Cells[col.Index] : null;
            }
            ClearSelection();
        }
    }
}
