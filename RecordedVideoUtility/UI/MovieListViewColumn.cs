/*
 * Defines a GridView column that carries a data-kind tag and a nullable sort direction, and keeps
 * its header's look in step with that direction. SortDirection is a dependency property, so
 * setting it fires OnSortDirectionChanged. The callback first puts the neutral header style back,
 * then applies an up or down arrow style when a direction is set. Every style is looked up by key
 * in the application resources, so those keys must exist at run time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selnevel.RecordedVideoUtility.Logic;
namespace Selnevel.RecordedVideoUtility.UI
{
    internal class MovieListViewColumn : GridViewColumn
    {
        public enum ColumnDataType
        {
            RecDate,
            Codec,
            Type,
            SdCard,
            Pc,
        }

        /// <summary>
        /// Plain CLR property: setting it never changes the header style, unlike SortDirection.
        /// </summary>
        public ColumnDataType DataType { get; set; }

        /// <summary>
        /// SortDirectionに変更があった時のイベントハンドラです。
        /// 矢印ヘッダー部分のスタイルを変更します。
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private static void OnSortDirectionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Called by WPF after SortDirection changes on a column, with e.NewValue holding the
            // new direction or null.
            MovieListViewColumn column = o as MovieListViewColumn;
            // Reset the header
            ResetSortDirectionArrow(column);
            // When the new value is null, the reset above has already left the neutral style, so
            // only a set direction needs a second style change.
            if (e.NewValue != null)
            {
                setSortDirectionArrow(column);
            }
        }

        /// <summary>
        /// 矢印ヘッダー部分のスタイルをリセットします。
        /// </summary>
        public static void ResetSortDirectionArrow(MovieListViewColumn column)
        {
            // Relies on the column's Header having been given a GridViewColumnHeader object rather
            // than plain content.
            GridViewColumnHeader columnHeader = column.Header as GridViewColumnHeader;
            columnHeader.Style = GetColumnHeaderStyle(null);
        }
        /// <summary>
        /// The default value of null means a new column starts with no arrow, and WPF calls the
        /// callback only when the stored value actually changes.
        /// </summary>
        public static readonly DependencyProperty SortDirectionProperty =
                               DependencyProperty.Register("SortDirection",
                                                           typeof(MovieListSorter.SortDirection?),
                                                           typeof(MovieListViewColumn),
                                                           new FrameworkPropertyMetadata(null,
                                                                     new PropertyChangedCallback(OnSortDirectionChanged)));
        public MovieListSorter.SortDirection? SortDirection
        { 
            get
            {
                return (MovieListSorter.SortDirection?)GetValue(SortDirectionProperty) ;
            }
            set {
                SetValue(SortDirectionProperty, value);
            }
        }

        /// <summary>
        /// 矢印ヘッダー部分のスタイルを変更します。
        /// </summary>
        private static void setSortDirectionArrow(MovieListViewColumn column)
        {
            GridViewColumnHeader columnHeader = column.Header as GridViewColumnHeader;
            // Ascend maps to true (up arrow style) and Descend maps to false (down arrow style).
            if (column.SortDirection == MovieListSorter.SortDirection.Ascend)
            {
                columnHeader.Style = GetColumnHeaderStyle(true);
            }
            else if (column.SortDirection == MovieListSorter.SortDirection.Descend)
            {
                columnHeader.Style = GetColumnHeaderStyle(false);
            }
            else
            {
                columnHeader.Style = GetColumnHeaderStyle(null);
            }
        }

        /// <summary>
        /// 矢印のスタイルを取得します。
        /// </summary>
        /// <param name="columnHeaderStatus"></param>
        /// <returns></returns>
        private static Style GetColumnHeaderStyle(bool? columnHeaderStatus)
        {
            // Because up is true, the second check below matches exactly the true case left after
            // false is handled.
            bool up = true;

            //***
            //*** ソート方向が指定されている時
            //***
            if (columnHeaderStatus != null)
            {
                //***
                //*** 降順
                //***
                if (!(bool)columnHeaderStatus)
                {
                    // False means descending, so the down arrow header style is used.
                    return (Style)Application.Current.FindResource("GridViewColumnHeaderDown_RVUtil");
                }

                //***
                //*** 昇順
                //***
                else if (((bool)columnHeaderStatus) == up)
                {
                    return (Style)Application.Current.FindResource("GridViewColumnHeaderUp_RVUtil");
                }
            }

            //***
            //*** ソート方向が指定されていない時
            //***
            return (Style)Application.Current.FindResource("GridViewColumnHeader_RVUtil");
        }
    }
}
