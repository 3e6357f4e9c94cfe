// Stand-in for the SourceGrid grid control (SourceGrid.dll with its DevAge.Drawing parts), which no
// package registry here serves. It holds only what LogSelectForm calls: a grid of header, text and
// checkbox cells with fixed-height rows, painted by itself, whose checkbox cells flip on a mouse
// click before every added controller gets OnClick for the clicked cell.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DevAge.Drawing
{
    public enum ControlDrawStyle
    {
        Normal,
        Disabled
    }

    public class CheckBoxElement
    {
        public ControlDrawStyle Style { get; set; }
    }
}

namespace SourceGrid
{
    public enum CellOptimizeMode
    {
        ForRows
    }

    public enum GridSelectionMode
    {
        Row
    }

    public struct Position
    {
        public int Row;
        public int Column;

        public Position(int row, int column)
        {
            Row = row;
            Column = column;
        }
    }

    public struct Range
    {
        public int StartRow;
        public int StartColumn;
        public int EndRow;
        public int EndColumn;

        public Range(int startRow, int startCol, int endRow, int endCol)
        {
            StartRow = startRow;
            StartColumn = startCol;
            EndRow = endRow;
            EndColumn = endCol;
        }
    }

    public class CellContext
    {
        public Position Position;
        private Cells.Cell _mCell;

        public CellContext(Position position, Cells.Cell cell)
        {
            Position = position;
            _mCell = cell;
        }

        public object Value
        {
            get { return (_mCell.Value); }
        }
    }

    public class ColumnInfo
    {
        public int Width = 80;
    }

    public class RowsCollection
    {
        private Grid _mGrid;

        public RowsCollection(Grid grid)
        {
            _mGrid = grid;
        }

        public int Count
        {
            get { return (_mGrid._mCells.Count); }
        }

        public void Insert(int index)
        {
            _mGrid._mCells.Insert(index, new Cells.Cell[_mGrid.ColumnsCount]);
            _mGrid.Invalidate();
        }

        public void RemoveRange(int startIndex, int count)
        {
            _mGrid._mCells.RemoveRange(startIndex, count);
            _mGrid.Invalidate();
        }
    }

    public class ControllerContainer
    {
        internal List<Cells.Controllers.ControllerBase> _mControllers = new List<Cells.Controllers.ControllerBase>();

        public void AddController(Cells.Controllers.ControllerBase controller)
        {
            _mControllers.Add(controller);
        }
    }

    public class Grid : UserControl
    {
        private const int RowHeight = 20;
        internal List<Cells.Cell[]> _mCells = new List<Cells.Cell[]>();
        private List<ColumnInfo> _mColumns = new List<ColumnInfo>();
        private ControllerContainer _mController = new ControllerContainer();
        private RowsCollection _mRows;

        public int FixedRows { get; set; }
        public int FixedColumns { get; set; }
        public CellOptimizeMode OptimizeMode { get; set; }
        public GridSelectionMode SelectionMode { get; set; }
        public string ToolTipText { get; set; }

        public Grid()
        {
            _mRows = new RowsCollection(this);
        }

        public int ColumnsCount
        {
            get { return (_mColumns.Count); }
            set
            {
                while (_mColumns.Count < value)
                    _mColumns.Add(new ColumnInfo());
                // Rows already inserted keep their arrays of the old length in this stub, whereas
                // the real SourceGrid grid resizes every row when the column count changes.
                _mColumns.RemoveRange(value, _mColumns.Count - value);
                Invalidate();
            }
        }

        public RowsCollection Rows
        {
            get { return (_mRows); }
        }

        public int RowsCount
        {
            get { return (_mCells.Count); }
        }

        public ControllerContainer Controller
        {
            get { return (_mController); }
        }

        public Cells.Cell this[int row, int col]
        {
            get { return (_mCells[row][col]); }
            set
            {
                value.Column = _mColumns[col];
                _mCells[row][col] = value;
                Invalidate();
            }
        }

        public Size RangeToSize(Range range)
        {
            int width = 0;
            for (int c = range.StartColumn; c <= range.EndColumn; c++)
                width += _mColumns[c].Width;
            return (new Size(width, (range.EndRow - range.StartRow + 1) * RowHeight));
        }

        private Rectangle CellRectangle(int row, int col)
        {
            Size s = RangeToSize(new Range(0, 0, 0, col));
            return (new Rectangle(s.Width - _mColumns[col].Width, row * RowHeight, _mColumns[col].Width, RowHeight));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            for (int row = 0; row < _mCells.Count; row++)
            {
                for (int col = 0; col < _mColumns.Count; col++)
                {
                    Rectangle rect = CellRectangle(row, col);
                    Cells.Cell cell = _mCells[row][col];
                    if (cell is Cells.ColumnHeader)
                        g.FillRectangle(SystemBrushes.Control, rect);
                    else if (cell != null && cell.View != null)
                        using (Brush b = new SolidBrush(cell.View.BackColor))
                            g.FillRectangle(b, rect);
                    g.DrawRectangle(SystemPens.ControlDark, rect);
                    if (cell is Cells.CheckBox)
                    {
                        Cells.Views.CheckBox view = cell.View as Cells.Views.CheckBox;
                        ButtonState state = (bool)cell.Value ? ButtonState.Checked : ButtonState.Normal;
                        if (!Enabled || (view != null && view.ElementCheckBox.Style == DevAge.Drawing.ControlDrawStyle.Disabled))
                            state |= ButtonState.Inactive;
                        ControlPaint.DrawCheckBox(g, rect.X + (rect.Width - 13) / 2, rect.Y + (rect.Height - 13) / 2, 13, 13, state);
                    }
                    else if (cell != null && cell.Value != null)
                    {
                        Font font = (cell.View != null && cell.View.Font != null) ? cell.View.Font : Font;
                        TextRenderer.DrawText(g, cell.Value.ToString(), font, rect, Enabled ? ForeColor : SystemColors.GrayText,
                            TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
                    }
                }
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            int row = e.Y / RowHeight;
            int col = 0;
            while (col < _mColumns.Count && !CellRectangle(row, col).Contains(e.Location))
                col++;
            if (row >= _mCells.Count || col >= _mColumns.Count || _mCells[row][col] == null)
                return;

            Cells.Cell cell = _mCells[row][col];
            if (cell is Cells.CheckBox)
            {
                cell.Value = !(bool)cell.Value;
                Invalidate();
            }
            foreach (Cells.Controllers.ControllerBase controller in _mController._mControllers)
                controller.OnClick(new CellContext(new Position(row, col), cell), EventArgs.Empty);
        }
    }
}

namespace SourceGrid.Cells
{
    public class Cell
    {
        public object Value;
        public Views.ViewBase View;
        public ColumnInfo Column;

        public Cell(object value)
        {
            Value = value;
        }
    }

    public class ColumnHeader : Cell
    {
        public ColumnHeader(string caption)
            : base(caption)
        {
        }
    }

    public class CheckBox : Cell
    {
        // The caption is not drawn: the grid shows the box alone.
        public CheckBox(string caption, bool checkedValue)
            : base(checkedValue)
        {
        }
    }
}

namespace SourceGrid.Cells.Views
{
    public class ViewBase
    {
        public Color BackColor = Color.White;
        public Font Font;
    }

    public class ColumnHeader : ViewBase
    {
    }

    public class CheckBox : ViewBase
    {
        public DevAge.Drawing.CheckBoxElement ElementCheckBox = new DevAge.Drawing.CheckBoxElement();
    }
}

namespace SourceGrid.Cells.Controllers
{
    public class ControllerBase
    {
        public virtual void OnClick(CellContext sender, EventArgs e)
        {
        }
    }
}
