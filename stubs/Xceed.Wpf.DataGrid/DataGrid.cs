// Stand-in for the commercial Xceed DataGrid for WPF (Xceed.Wpf.DataGrid), which is not served:
// only the members the manager application (002) uses, built on WPF's own ListView and GridView.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid")]

namespace Xceed.Wpf.DataGrid
{
    /// <summary>Holds the licence key the real grid checks; the stand-in needs none.</summary>
    public static class Licenser
    {
        public static string LicenseKey { get; set; }
    }

    /// <summary>One grid column: the item property it shows (FieldName), its header and cell template.</summary>
    public class Column
    {
        private object m_Title;

        public Column()
        {
            Visible = true;
            GridColumn = new GridViewColumn();
        }

        internal GridViewColumn GridColumn { get; private set; }

        public string FieldName { get; set; }

        public bool Visible { get; set; }

        /// <summary>Template for the cell's value (not the whole item), as in the real grid.</summary>
        public DataTemplate CellContentTemplate { get; set; }

        public object Title
        {
            get { return m_Title ?? FieldName; }
            set { m_Title = value; GridColumn.Header = value; }
        }

        internal object ValueOf(object item)
        {
            System.Reflection.PropertyInfo property = item == null ? null : item.GetType().GetProperty(FieldName);
            return property == null ? null : property.GetValue(item, null);
        }
    }

    /// <summary>A grid row; raises EditEnded when the keyboard focus leaves it after it had it.</summary>
    public class Row : ListViewItem
    {
        public static readonly RoutedEvent EditEndedEvent = EventManager.RegisterRoutedEvent(
            "EditEnded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Row));

        public event RoutedEventHandler EditEnded
        {
            add { AddHandler(EditEndedEvent, value); }
            remove { RemoveHandler(EditEndedEvent, value); }
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            DataGridControl grid = ItemsControl.ItemsControlFromItemContainer(this) as DataGridControl;
            if (!(bool)e.NewValue && grid != null && !grid.ReadOnly)
            {
                RaiseEvent(new RoutedEventArgs(EditEndedEvent, this));
            }
        }
    }

    /// <summary>The row that holds one data item.</summary>
    public class DataRow : Row
    {
    }

    /// <summary>The grid: a ListView whose GridView is built from Columns.</summary>
    public class DataGridControl : ListView
    {
        private readonly ObservableCollection<Column> m_Columns = new ObservableCollection<Column>();
        private readonly GridView m_View = new GridView();

        public DataGridControl()
        {
            AutoCreateColumns = true;
            m_Columns.CollectionChanged += delegate { BuildView(); };
        }

        public ObservableCollection<Column> Columns
        {
            get { return m_Columns; }
        }

        public bool AutoCreateColumns { get; set; }

        /// <summary>A read-only grid raises no EditEnded.</summary>
        public bool ReadOnly { get; set; }

        /// <summary>A copy of the current selection.</summary>
        public new IList<object> SelectedItems
        {
            get { return base.SelectedItems.Cast<object>().ToList(); }
        }

        /// <summary>The item a row container shows, or DependencyProperty.UnsetValue for any other element.</summary>
        public object GetItemFromContainer(DependencyObject container)
        {
            return ItemContainerGenerator.ItemFromContainer(container);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataRow();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DataRow;
        }

        /// <summary>Prints the visible columns of every item as a table, asking for the printer first when showPrintDialog is true.</summary>
        public void Print(bool showPrintDialog)
        {
            PrintDialog dialog = new PrintDialog();
            if (showPrintDialog && dialog.ShowDialog() != true)
            {
                return;
            }
            List<Column> columns = m_Columns.Where(c => c.Visible).ToList();
            Table table = new Table();
            TableRowGroup group = new TableRowGroup();
            table.RowGroups.Add(group);
            group.Rows.Add(MakeRow(columns.Select(c => c.Title)));
            foreach (object item in Items)
            {
                group.Rows.Add(MakeRow(columns.Select(c => c.ValueOf(item))));
            }
            FlowDocument document = new FlowDocument(table);
            document.ColumnWidth = dialog.PrintableAreaWidth;
            dialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, Name);
        }

        private static TableRow MakeRow(IEnumerable<object> values)
        {
            TableRow row = new TableRow();
            foreach (object value in values)
            {
                row.Cells.Add(new TableCell(new Paragraph(new Run(Convert.ToString(value)))));
            }
            return row;
        }

        /// <summary>
        /// One GridView column per visible Column; a CellContentTemplate gets the field's value as
        /// its data. With no columns and AutoCreateColumns the items show as plain text.
        /// </summary>
        private void BuildView()
        {
            if (m_Columns.Count == 0 && AutoCreateColumns)
            {
                View = null;
                return;
            }
            m_View.Columns.Clear();
            foreach (Column column in m_Columns.Where(c => c.Visible))
            {
                GridViewColumn gridColumn = column.GridColumn;
                gridColumn.Header = column.Title;
                if (column.CellContentTemplate != null)
                {
                    FrameworkElementFactory presenter = new FrameworkElementFactory(typeof(ContentPresenter));
                    presenter.SetBinding(ContentPresenter.ContentProperty, new Binding(column.FieldName));
                    presenter.SetValue(ContentPresenter.ContentTemplateProperty, column.CellContentTemplate);
                    gridColumn.CellTemplate = new DataTemplate { VisualTree = presenter };
                }
                else
                {
                    gridColumn.DisplayMemberBinding = new Binding(column.FieldName);
                }
                m_View.Columns.Add(gridColumn);
            }
            View = m_View;
        }
    }
}
