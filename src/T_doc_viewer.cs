/*
 * Builds a printable table of logged device readings and shows it in a print preview.
 * dg_print_preview copies the dev_data_struct items of a DataGrid into a DataTable of strings
 * whose row 0 holds the column titles. myDocumentViewer lays that table out with
 * StoreDataSetPaginator, writes it into an in-memory XPS package registered in PackageStore under
 * one fixed URI, and displays it. The window and the viewer share one PrintDialog and one
 * DataTable, so orientation and printer choices made in either place affect later layouts. The
 * viewer's Loaded handler must run before set_margins or reload, because it creates the first
 * paginator; My_pag reuses the same pagination to print only a chosen page range.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Printing;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shell;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.IO.Packaging;
using System.IO;
using System.Windows.Xps.Serialization;
using System.Windows.Media.Effects;
using System.ComponentModel;

namespace mn2
{
    /// <summary>
    /// One timestamped reading of one parameter; an infinite reading is stored as NaN so it can be
    /// recognised as invalid.
    /// </summary>
    [Serializable]
    public class one_chan_data_struct //одна точка графика
    {
        public DateTime DateTime_val { get; set; }//время и дата
        public float value { get; set; }// значение выбраного параметра
        //конструктор
        public one_chan_data_struct(DateTime _datetime_val, float _value)
        {
            DateTime_val = _datetime_val;
            // Both infinities are replaced with NaN, while finite values and an incoming NaN are
            // kept as they are.
            if (Single.IsNegativeInfinity(_value) || Single.IsPositiveInfinity(_value) || Single.IsInfinity(_value))
               value=Single.NaN;//выставляим флаг не валидности
            else
               value = _value;
        }
    }//структура для хранения значений термодатчика
    /// <summary>
    /// One logged record for all channels, with the value, SP and P of each channel kept both as
    /// raw floats and as strings formatted for the device type.
    /// </summary>
    [Serializable]
    public class dev_data_struct
    {
        public string[] val_Array_str { get; set; }//массив значений в строковом формате
        public float[] val_Array_float { get; set; }//массив значений в сыром формате
        public string[] val_Array_SP_str { get; set; }
        public float[] val_Array_SP_float { get; set; }
        public string[] val_Array_P_str { get; set; }
        public float[] val_Array_P_float { get; set; }
        public int size;//размерность массива
        private DateTime datetime_val;//поле для хранения даты и времени
        public int period;
        //конструктор
        public dev_data_struct(DateTime _datetime_val, int _size, float[] _val_Array, float[] _val_Array_SP, float[] _val_Array_P, DEV_TYPE _type,int _period)
        {
            period = _period;
            size = _size;
            datetime_val = _datetime_val;
            val_Array_str = new string[_size];
            val_Array_float = new float[_size];
            val_Array_SP_str = new string[_size];
            val_Array_SP_float = new float[_size];
            val_Array_P_str = new string[_size];
            val_Array_P_float = new float[_size];
            // All six arrays have length _size, and each input array must hold at least _size
            // values or the indexing below throws.
            for (int i = 0; i < _size; i++)//заполяем массив с форматом
            {
                val_Array_float[i] = _val_Array[i];
                // The same device-type formatter is applied to the value, SP and P arrays, so the
                // printed text follows DevType2DataStr and not the raw floats.
                val_Array_str[i] = MyCommonFunc.DevType2DataStr(_type, _val_Array[i]);
                val_Array_SP_float[i] = _val_Array_SP[i];
                val_Array_SP_str[i] = MyCommonFunc.DevType2DataStr(_type, _val_Array_SP[i]);
                val_Array_P_float[i] = _val_Array_P[i];
                val_Array_P_str[i] = MyCommonFunc.DevType2DataStr(_type, _val_Array_P[i]);
            }
        }
        /// <summary>
        /// The setter discards its value, so this text is always derived from datetime_val;
        /// init_table copies it into column 0 of the printout.
        /// </summary>
        public string DateTime_val_str
        {
            get { return datetime_val.ToString("dd.MM.yy HH:mm:ss"); }
            set { }
        }
        public DateTime DateTime_val
        {
            get { return datetime_val; }
            set { datetime_val = value; }
        }
    }
    public partial class dg_print_preview : Window
    {
        /// <summary>
        /// This dialog is shared with the viewer, which reads its PrintTicket and printable area
        /// both to lay out pages and to print them.
        /// </summary>
        PrintDialog pd = new PrintDialog();
        /// <summary>
        /// Every column holds strings, and row 0 holds the titles that
        /// StoreDataSetPaginator.GetPage draws as bold headers.
        /// </summary>
        DataTable tb = new DataTable();
        DataGrid dg;
        DevProps source_dp;
        myDocumentViewer dv1;
        bool show_SP;//показывать кан-ну SP
        bool show_P;//показывать кан-ну P
        /// <summary>
        /// The fields are set before init_table because it reads dg, source_dp and both show flags,
        /// and the table is filled before the viewer is built from it.
        /// </summary>
        public dg_print_preview(DataGrid _dg, DevProps _dp,bool _sp,bool _p)
        {
            InitializeComponent();
            show_SP = _sp;
            show_P = _p;
            source_dp = _dp;
            pd.PrintTicket.PageOrientation = PageOrientation.Portrait;
            dg = _dg;
            init_table();
            dv1=new myDocumentViewer(pd,tb);
            ViewerGrid.Children.Add(dv1);//добавть
            dv1.FitToHeight();
        }
        private void init_table()
        {
            // The first grid item must exist and be a dev_data_struct, because its size sets the
            // channel count used for every row.
            int chan_count = (dg.Items.GetItemAt(0) as dev_data_struct).size;
            int cols_per_chan=1;
            // Only TERMODAT_INT devices get SP and P columns, so for other device types _sp and _p
            // have no effect.
            if (source_dp.dev_type == DEV_TYPE.TERMODAT_INT)
            {
                if (show_SP) cols_per_chan++;
                if (show_P) cols_per_chan++;
            }
            // One date column plus chan_count*cols_per_chan. For 4 channels with SP and P,
            // cols_per_chan is 3, giving 13 columns; channel 2 then uses columns 4, 5 and 6.
            for (int i=0;i<chan_count*cols_per_chan+1;i++)//Добавляем столбцы в таблицу
                using (DataColumn newDataGridColumn = new DataColumn())//прибираем за собой
                {
                    // Every cell, including dates and numbers, is stored as already-formatted
                    // text.
                    newDataGridColumn.DataType = Type.GetType("System.String");
                    newDataGridColumn.ReadOnly = false;
                    newDataGridColumn.Unique = false;
                    tb.Columns.Add(newDataGridColumn);//добиваем список столбцов табдлицы
                }
            DataRow row;//новая строка таблицы ит новые данные
            row = tb.NewRow();
            // The padding widens the date column, because GetPage sizes each column to its header
            // text and right-aligns the values to that width.
            row[0] = "            Дата и время";//для читабельности добавляем пробелов
            for (int i = 0; i < chan_count; i++)
            {
                row[i*cols_per_chan+1] = "Канал"+(i+1).ToString() + "(Зн-е)";
                if (cols_per_chan > 1) 
                {
                    // j is the offset inside a channel's block: SP takes offset 2, and P takes
                    // offset 3 after SP or offset 2 without it, for example column i*2+2 when only
                    // P is shown.
                    int j = 2;
                    if (show_SP)
                    {
                        row[i * cols_per_chan + j] = "Канал" + (i + 1).ToString() + "(SP)";
                        j++;
                    }
                    if (show_P)
                    {
                        row[i * cols_per_chan + j] = "Канал" + (i + 1).ToString() + "(P(%))";
                    }
                }
            }           
            tb.Rows.Add(row);
            // The data rows follow the title row in grid order, and each item must be a
            // dev_data_struct because of the foreach cast.
            foreach (dev_data_struct line in dg.Items)
            {
                row = tb.NewRow();
                row[0]=line.DateTime_val_str;//пишем время и дату
                for (int i = 0; i < chan_count; i++)//в зависимости от числа каналов увеличвыаем число записей
                {
                    row[i * cols_per_chan + 1] = line.val_Array_str[i];
                    if (cols_per_chan > 1)
                    {
                        int j = 2;
                        if (show_SP)
                        {
                            row[i * cols_per_chan + j] = line.val_Array_SP_str[i];
                            j++;
                        }
                        if (show_P)
                            row[i * cols_per_chan + j] = line.val_Array_P_str[i];
                    }
                }
                tb.Rows.Add(row);
            }
        }
        /// <summary>
        /// Applies the orientation and margins from the form and rebuilds the preview.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (book_but.IsChecked == true)
            {
                pd.PrintTicket.PageOrientation = PageOrientation.Portrait;//портретная ориентация
            }
            else
                pd.PrintTicket.PageOrientation = PageOrientation.Landscape;//альбомная ориентация
            //применяем новые настройки
            double left_m=double.Parse(tb_left.Text);
            double right_m = double.Parse(tb_right.Text);
            double top = double.Parse(tb_top.Text);
            double bottom = double.Parse(tb_bottom.Text);
            // The margins are stored in the viewer before reload, because init_docs builds a new
            // paginator from those stored values.
            dv1.set_margins(left_m,right_m,top,bottom);
            dv1.reload();
         }
        private void perc_text_preview(object sender, TextCompositionEventArgs e)
        {
            // Each typed character must be exactly one digit, so a decimal point or minus sign
            // cannot be typed.
            Regex regex = new Regex(@"^[0-9]$");
            Match match = regex.Match(e.Text);// match within text
            if (!match.Success)
            {
                e.Handled = true;
            }
        }
        private void perc_text_changed(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            double val;
            // An empty box, or pasted text that is not a number, is reset to "0" so double.Parse in
            // button1_Click always gets a number.
            if (!double.TryParse(tb.Text, out val))
                tb.Text = "0";
        }
    }
    /// <summary>
    /// A DocumentViewer that shows the table as an in-memory XPS document and replaces the toolbar
    /// print action with one that can print a page range.
    /// </summary>
    public class myDocumentViewer : DocumentViewer //класс просмотра документов
    {
        private PrintDialog pd;//настройки печати библиотеки
        private DataTable tb;//источник данных таблица
        private StoreDataSetPaginator paginator;//страницатор
        private double marg_left = 20;//поля страницы слева
        private double marg_right = 20;
        private double marg_top = 20;
        private double marg_bottom = 20;
        private TreeView tw = new TreeView();
        private bool is_loaded_init = false;
        /// <summary>
        /// A fixed key in the process-wide PackageStore, which also serves as the XPS document's
        /// URI, so only one package can be registered under it at a time.
        /// </summary>
        private Uri documentUri = new Uri("pack://filename.xps");
        private Package package;//пакет и XPS-документ, показанные сейчас
        private XpsDocument xpsDocument;
        //конструктор
        public myDocumentViewer(PrintDialog _pd, DataTable _tb)
            : base()
        {
            pd = _pd;
            tb = _tb;
            // Loading builds the document, and unloading removes the package from the store.
            Loaded += new RoutedEventHandler(myDocumentViewer_Loaded);
            Unloaded += new RoutedEventHandler(myDocumentViewer_UnLoaded);
        }
        //при загрузке контрола
        private void myDocumentViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can be raised again when the control re-enters the visual tree, and the guard
            // keeps the print hook and the document from being set up twice.
            if (!is_loaded_init)
            {
                is_loaded_init = true;
                RecreateMyPrintBut(this);
                init_docs();
            }
        }
        //перезагрузка сущности страницатора
        public void reload()
        {
            // PackageStore.AddPackage rejects a URI that is already registered, so the old entry
            // is removed before init_docs adds the new package.
            PackageStore.RemovePackage(documentUri);
            init_docs();
        }
        //задать размеры полей страницы
        public void set_margins(double _left, double _right, double _top, double _bottom)
        {
            marg_left = _left;
            marg_right = _right;
            marg_top = _top;
            marg_bottom = _bottom;
            // The current paginator must already exist, meaning Loaded has run; it receives the
            // values, but the page count only changes when reload builds a new one.
            paginator.left_margin = marg_left;
            paginator.right_margin = marg_right;
            paginator.top_margin = marg_top;
            paginator.bottom_margin = marg_bottom;
        }
        private void myDocumentViewer_UnLoaded(object sender, RoutedEventArgs e)
        {
            PackageStore.RemovePackage(documentUri);
        }
        //первичная инициализация страницатора-источника
        public void init_docs()
        {
            // A fresh paginator is built on every call, using Calibri at 14 and the dialog's
            // current printable area as the page size.
            paginator = new StoreDataSetPaginator(tb, new Typeface("Calibri"), 14, marg_left, marg_right, marg_top, marg_bottom, new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight));
            MemoryStream ms = new MemoryStream();
            // The previous document and package, already removed from the store, are closed.
            if (xpsDocument != null) xpsDocument.Close();
            if (package != null) package.Close();
            package = Package.Open(ms, FileMode.Create, FileAccess.ReadWrite);
            // The package is registered so the XpsDocument opened with the same URI can resolve
            // its parts through PackageStore.
            PackageStore.AddPackage(documentUri, package);
            xpsDocument = new XpsDocument(package, CompressionOption.Fast, documentUri.AbsoluteUri);
            XpsDocumentWriter xpsDocumentWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
            // The paginator's pages are serialized into the package with the dialog's PrintTicket,
            // and the fixed document read back from it becomes the viewer's content.
            xpsDocumentWriter.Write(paginator, pd.PrintTicket);
            Document = xpsDocument.GetFixedDocumentSequence();
        }
        //подмена обработчика стандартной кнопки печати библиотеки
        public void RecreateMyPrintBut(DependencyObject element)
        {
            tw.Items.Clear();
            // Template parts exist only after the template is applied, which is why this runs from
            // the Loaded handler.
            ScrollViewer viewer = Template.FindName("PART_ContentHost", this) as ScrollViewer;
            Grid parent = viewer.Parent as Grid;
            // The walk starts at the first child of the grid that contains the content host and
            // searches for the toolbar.
            ProcessElement(parent.Children[0], null);//рекурсивная процедура
        }
        //обработка нажатия стандартной кнопки печати библиотеки
        private void myDocumentViewer_PreviewMouseUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The mouse-up is marked handled here, so this handler's dialog-based printing runs in
            // place of the button's own handling.
            e.Handled = true;
            double old_area_width = pd.PrintableAreaWidth;
            double old_area_height = pd.PrintableAreaHeight;
            pd.MinPage = 1;
            // The range the dialog offers matches the pages currently shown in the preview.
            pd.MaxPage = (uint)Document.DocumentPaginator.PageCount;
            pd.UserPageRangeEnabled = true;
            if (pd.ShowDialog() == true)
            {
                // When another printer or paper changes the printable area, the preview is rebuilt
                // so that page numbers and layout match what will be printed.
                if (old_area_height != pd.PrintableAreaHeight || old_area_width != pd.PrintableAreaWidth)//проверка необходимости перезагрузки документа
                {
                    PackageStore.RemovePackage(documentUri);//переинициализируем документ
                    init_docs();
                }
                if (pd.PageRangeSelection == System.Windows.Controls.PageRangeSelection.UserPages)
                {
                    // Prints the chosen range with its own paginator at the preview's font size
                    // 14, so the chosen page numbers are the preview's pages.
                    My_pag pag = new My_pag(pd.PageRange.PageFrom, pd.PageRange.PageTo, tb, new Typeface("Calibri"), 14, marg_left, marg_right, marg_top, marg_bottom, new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight));
                    pd.PrintDocument(pag, "Печать документа...");
                }
                else pd.PrintDocument(Document.DocumentPaginator, "Печать документа...");
            }
        }
        private bool OnElementFound(DependencyObject element)
        {
            // Elements are matched by type name, and the first visual child of a ToolBarPanel is
            // taken as the print button to hook.
            if (element.GetType().Name == "ToolBarPanel")
            {
                (VisualTreeHelper.GetChild(element, 0) as Button).PreviewMouseUp += new MouseButtonEventHandler(myDocumentViewer_PreviewMouseUp);
                // Returning false stops ProcessElement from descending below the toolbar panel,
                // while the walk still continues through the panel's siblings.
                return false;
            }
            else
                return true;
        }
        public void ProcessElement(DependencyObject element, TreeViewItem previousItem)
        {
            TreeViewItem newItem = new TreeViewItem();
            // The check comes before the item is added, so a matched ToolBarPanel is neither
            // recorded in tw nor walked further.
            if (!OnElementFound(element))
                return;
            newItem.Header = element.GetType().Name;
            newItem.IsExpanded = true;
            if (previousItem == null)
            {
                tw.Items.Add(newItem);
            }
            else
            {
                previousItem.Items.Add(newItem);
            }
            // A depth-first walk over the visual tree that mirrors each visited element's type
            // name into tw.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
               ProcessElement(VisualTreeHelper.GetChild(element, i), newItem);
            }
        }
    }
    /// <summary>
    /// A paginator that exposes only pages start_page through end_page of the same layout
    /// StoreDataSetPaginator would produce.
    /// </summary>
    public class My_pag : StoreDataSetPaginator
    {
        private int start_page;
        private int end_page;
        public override Size PageSize
        {
            get { return pageSize; }
            // Setting the size repaginates, so rowsPerPage and pageCount match the new page.
            set { pageSize = value; PaginateData(); }
        }
        public My_pag(int _start_page, int _end_page, DataTable dt, Typeface typeface, double fontSize, double marg_left, double marg_right, double marg_top, double marg_bottom, Size pageSize)
            : base()
        {
            start_page = _start_page;
            end_page = _end_page;
            this.dt = dt;
            this.typeface = typeface;
            this.fontSize = fontSize;
            left_margin = marg_left;
            right_margin = marg_right;
            top_margin = marg_top;
            bottom_margin = marg_bottom;
            this.pageSize = pageSize;
            // The fields are assigned here because the parameterless base constructor sets
            // nothing, and PaginateData then computes the same rowsPerPage as the preview.
            PaginateData();
        }
        public override bool IsPageCountValid
        {
            get
            {
                return true;
            }
        }
        public override int PageCount
        {
            get
            {
                // The count is inclusive, so pages 3 to 5 give 3 pages.
                return end_page - start_page + 1;
            }
        }
        public override IDocumentPaginatorSource Source
        {
            get
            {
                return null;
            }
        }
        // The dialog's page numbers are one-based, so page 0 here is page start_page.
        public override DocumentPage GetPage(int pageNumber)
        {
            // For the range 3 to 5, requested page 0 renders base page 2 and requested page 2
            // renders base page 4, the zero-based numbers of preview pages 3 and 5.
            return base.GetPage(pageNumber + start_page - 1);
        }
    }
    /// <summary>
    /// Lays out a DataTable whose row 0 holds column titles as fixed pages, drawing each page with
    /// a DrawingVisual.
    /// </summary>
    public class StoreDataSetPaginator : DocumentPaginator//класс расширяющий класс пагинатор
    {
        public DataTable dt;//таблица для печати
        public Typeface typeface;//шрифт для печати
        public double fontSize;//размер шрифта
        public double left_margin;//размер левого отступа
        public double right_margin;//размер правого отступа
        public double top_margin;//размер верхнего отступа
        public double bottom_margin;//размеры нижнего отступа
        public int pageCount;//число страниц печати
        /// <summary>
        /// This counts the header line, so each page shows rowsPerPage-1 data rows.
        /// </summary>
        public int rowsPerPage;//число строк на одну страницу
        public Size pageSize;//размеры страницы для печати
        public override Size PageSize
        {
            get { return pageSize; }
            // Assigning a new size repaginates at once, keeping PageCount consistent with it.
            set { pageSize = value; PaginateData(); }
        }
        public StoreDataSetPaginator()
            : base()
        {
        }
        //конструктор, который принимает на вод сет, шрифт с размером, и размер страницы печати
        public StoreDataSetPaginator(DataTable dt, Typeface typeface, double fontSize, double marg_left, double marg_right, double marg_top, double marg_bottom, Size pageSize)
            : base()
        {
            this.dt = dt;
            this.typeface = typeface;
            this.fontSize = fontSize;
            left_margin = marg_left;
            right_margin = marg_right;
            top_margin = marg_top;
            bottom_margin = marg_bottom;
            this.pageSize = pageSize;
            PaginateData();
        }
        //метод, который рассчитывает количество страниц
        public void PaginateData()
        {
            FormattedText text = GetFormattedText("A");//высота буквы
            // The line pitch is text height plus 2. For a page height of 1056, margins of 20 and
            // 20, and a text height of 19, that gives floor(1016/21) = 48, and the header line
            // brings it to 47.
            rowsPerPage = (int)((pageSize.Height - (top_margin + bottom_margin)) / (text.Height + 2));
            rowsPerPage--; // учитываем строку заголовка
            // dt.Rows.Count includes the header row 0, and GetPage shows rowsPerPage-1 data rows a
            // page. For example 147 rows at 49 per page give ceil(146/48) = 4 pages.
            pageCount = (int)Math.Ceiling((double)(dt.Rows.Count - 1) / (rowsPerPage - 1));
        }
        //вспомогательный метод для получения элемента FormattedText
        private FormattedText GetFormattedText(string text)
        {
            return GetFormattedText(text, typeface);
        }
        //метод для получения элемента FormattedText
        private FormattedText GetFormattedText(string text, Typeface typeface)
        {
            // Text is measured in the current culture, left to right and in black; the
            // one-argument overload uses the regular typeface for values.
            return new FormattedText(text,
                                                System.Globalization.CultureInfo.CurrentCulture,
                                                System.Windows.FlowDirection.LeftToRight,
                                                typeface,
                                                fontSize,
                                                Brushes.Black);
        }
        //вспомогательно свойство
        public override bool IsPageCountValid
        {
            get
            {
                // Pagination is done eagerly in the constructor and in the PageSize setter, so the
                // count is always reported as final.
                return true;
            }
        }
        //получаем число страниц
        public override int PageCount
        {
            get
            {
                return pageCount;
            }
        }
        //вспомогательное свойство
        public override IDocumentPaginatorSource Source
        {
            get
            {
                return null;
            }
        }
        //перегруженный метод для получения текущей страницы
        public override DocumentPage GetPage(int pageNumber)
        {
            FormattedText ft = GetFormattedText("A");
            FormattedText ft_col_name = GetFormattedText("A");
            double left_x = left_margin;
            // Pages step by rowsPerPage in j, but each page shows only rowsPerPage-1 rows;
            // subtracting pageNumber when reading closes the gap.
            int pageStart = pageNumber * rowsPerPage;
            int pageEnd = pageStart + rowsPerPage;
            // pageEnd is exclusive; j runs from pageStart+1 to pageEnd-1, and the row read is
            // j - pageNumber.
            DrawingVisual drawingVisual = new DrawingVisual();   // создаем новый документ
            Point point = new Point(left_margin, top_margin); // создаем точку вывода
            using (DrawingContext dc = drawingVisual.RenderOpen()) // создаем контекст
            {
                    // The headers use the same family as the values, only in bold.
                    Typeface newboldTypeface = new Typeface(typeface.FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);//заглавный шрифт
                    point.X = left_x;//лев=X
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                            point.Y = top_margin;
                            ft_col_name = GetFormattedText(dt.Rows[0][i].ToString(), newboldTypeface);
                            // The test reserves this column's header width plus the 10 gap.
                            // A column that does not fit is skipped, not wrapped to another page.
                            if (point.X < pageSize.Width - (left_margin + right_margin) - (ft_col_name.Width + 10))
                            {
                                dc.DrawText(ft_col_name, point);//рисуем жирным
                                // With rowsPerPage 48, page 0 reads rows 1 to 47, and page 1 (j
                                // from 49 to 95, minus 1) reads rows 48 to 94, so no row is
                                // repeated or lost.
                                for (int j = pageStart + 1; j < pageEnd; j++)
                                {
                                    // On the last page the loop stops at the table's last row.
                                    if (j - pageNumber > dt.Rows.Count - 1)
                                    {
                                        break;
                                    }
                                    ft = GetFormattedText(dt.Rows[j - pageNumber][i].ToString());
                                    point.Y += ft.Height + 2;
                                    //выравниваем по правому краю столбца
                                    System.Windows.Point point2 = new Point(point.X + ft_col_name.Width - ft.Width, point.Y);
                                    dc.DrawText(ft, point2);//пишем обычным
                                }
                                // One more pitch is added below the last value so the separator
                                // reaches the bottom of the final row.
                                point.Y += ft.Height + 2;//доводим Y до средней отметки
                                // The vertical separator sits 5 units left of the column, in the
                                // middle of the 10-unit gap left by the previous column.
                                dc.DrawLine(new Pen(Brushes.Gray, 1), new Point(point.X - 5, top_margin), new Point(point.X - 5, point.Y));
                                // Each column is exactly as wide as its header plus the gap, so a
                                // value wider than its header extends past the column on the left.
                                point.X += ft_col_name.Width + 10;//сдвигаем по X  
                            }
                            else
                            {
                                // A skipped column still advances Y by the same rows, so the
                                // closing line at the table's right edge gets the full table
                                // height.
                                for (int j = pageStart + 1; j < pageEnd; j++)
                                {
                                    if (j - pageNumber > dt.Rows.Count - 1)
                                    {
                                        break;
                                    }
                                    point.Y += ft.Height + 2;
                                }
                                point.Y += ft.Height + 2;//доводим Y до средней отметки                      
                            }
                    }
                    // This closes the right edge of the last drawn column, at the X where the next
                    // column would have started.
                    dc.DrawLine(new Pen(Brushes.Gray, 1), new Point(point.X -5 , top_margin), new Point(point.X - 5, point.Y));//дорисовываем боковину таблицы
                    point.Y = top_margin;
                    // One horizontal line is drawn per row boundary, from the top of the header
                    // down, giving k+2 lines for k data rows, or rowsPerPage+1 on a full page.
                    for (int i = pageStart; i <= pageEnd; i++)
                    {
                        if (i - pageNumber > dt.Rows.Count)
                        { break; }
                        dc.DrawLine(new Pen(Brushes.Gray, 1), new Point(left_x-5, point.Y), new Point(point.X - 5, point.Y));
                        point.Y += ft.Height + 2;
                    }// дорисовываем низ и верх таблицы
            }
            // возвращаем документ
            return new DocumentPage(drawingVisual, pageSize, new Rect(pageSize), new Rect(pageSize));
        }
    }
}
