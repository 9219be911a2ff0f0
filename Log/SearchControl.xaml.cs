/*
 * Search bar that collects a search string and a case-sensitivity flag into one SearchInfo and
 * hands it to the SearchRunEvent subscriber, passing true for a downward search and false for an
 * upward one. The up and down buttons are enabled only after a handler reports success. They are
 * disabled again whenever the text or the case option changes, so stepping through results always
 * follows a successful search made with the current settings.
 */
using System.Windows;
using System.Windows.Controls;


namespace Selnevel.AdminTool.Log
{
    /// <summary>
    /// SearchControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchControl : UserControl
    {
        /// <summary>
        /// The handler's return value decides whether the up and down buttons become usable.
        /// </summary>
        public delegate bool SearchRunEventHandler(bool IsUpToDown,SearchInfo searchInfo);
        public event SearchRunEventHandler SearchRunEvent;

        public delegate void NoSelectedItemsInListViewHandler();
        /// <summary>
        /// Raised when the search box is emptied, so the owner can clear its own state.
        /// </summary>
        public event NoSelectedItemsInListViewHandler NoSelectedItemsInListViewEvent;

        //SearchInfo
        public SearchInfo SearchInfo { get; set; }

        public SearchControl()
        {
            InitializeComponent();
            // This one SearchInfo instance is updated in place by every search, so handlers always
            // receive the same object.
            SearchInfo = new SearchInfo();
        }

        /// <summary>
        /// 検索イベント
        /// </summary>
        /// <param name="sender">呼び出しもと</param>
        /// <param name="e">routedEventArgs</param>
        private void Search_Click(object sender, RoutedEventArgs e)
        {
            // Reads the text box and check box fresh before each search so the handler never sees
            // stale settings; the check box's IsChecked must not be null here.
            GetSearchInfo();
            if (SearchRunEvent != null)
            {
                if (SearchRunEvent.Invoke(true, SearchInfo) == true)
                {
                    this.Control_Button_ToDown.IsEnabled = true;
                    this.Control_Button_ToUp.IsEnabled = true;
                }
            }

        }

        /// <summary>
        /// 検索情報を取得
        /// </summary>
        private void GetSearchInfo()
        {
            //1.検索文字列
            SearchInfo.SearchStr = this.Control_Textbox_SearchStr.Text;
            //2.大文字／小文字の区別を設定
            SearchInfo.MatchCase = this.Control_CheckBox_MatchCase.IsChecked.Value;
        }

        /// <summary>
        /// 検索文字列が入ってなかったら、検索ボタンを使用不可能にする
        /// </summary>
        /// <param name="sender">呼び出しもと</param>
        /// <param name="e">TextChangedEventArgs</param>
        private void InputText_Change(object sender, TextChangedEventArgs e)
        {
            // Any edit disables up and down until a new search succeeds. An empty box additionally
            // disables Search itself.
            if (this.Control_Textbox_SearchStr.Text.Length == 0)
            {
                this.Control_Button_Search.IsEnabled = false;
                if (NoSelectedItemsInListViewEvent != null)
                {
                    NoSelectedItemsInListViewEvent.Invoke();
                }
            }
            else
            {
                this.Control_Button_Search.IsEnabled = true;
                this.SearchInfo.SearchStr = Control_Textbox_SearchStr.Text;
            }
            this.Control_Button_ToUp.IsEnabled = false;
            this.Control_Button_ToDown.IsEnabled = false;
        }

        /// <summary>
        /// 大文字／小文字の区別を設定
        /// </summary>
        /// <param name="sender">呼び出しもと</param>
        /// <param name="e">routedEventArgs</param>
        private void MatchCase_Click(object sender, RoutedEventArgs e)
        {
            // Toggling case sensitivity changes what matches, so the previous results can no
            // longer be stepped through.
            this.Control_Button_ToDown.IsEnabled = false;
            this.Control_Button_ToUp.IsEnabled = false;

        }

        private void ToUp_Click(object sender, RoutedEventArgs e)
        {
            //1.検索情報を取得
            GetSearchInfo();
            if (SearchRunEvent != null)
            {
                // false selects the upward direction.
                if (SearchRunEvent.Invoke(false, SearchInfo) == true)
                {
                    this.Control_Button_ToDown.IsEnabled = true;
                    this.Control_Button_ToUp.IsEnabled = true;
                }
            }
        }

        private void ToDown_Click(object sender, RoutedEventArgs e)
        {
            //1.検索情報を取得
            GetSearchInfo();
            if (SearchRunEvent != null)
            {
                if (SearchRunEvent.Invoke(true, SearchInfo) == true)
                {
                    this.Control_Button_ToDown.IsEnabled = true;
                    this.Control_Button_ToUp.IsEnabled = true;
                }
            }
        }
        /// <summary>
        /// UpButtonとDownButtonを使用不可能にする
        /// </summary>
        public void UpAndDownDisabled()
        {
            // Public so that the owner can disable stepping from outside this control.
            this.Control_Button_ToDown.IsEnabled = false;
            this.Control_Button_ToUp.IsEnabled = false;
        }
    }

}
