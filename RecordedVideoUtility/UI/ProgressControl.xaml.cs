/*
 * Shows a progress bar with a message, an extra text line and a cancel button for one of five
 * long-running operations. Setting ProgressType picks the message from resources and resets the
 * extra text and cancel button, so it is set before each operation. ProgressValue updates the bar
 * and, only for deletion, disables cancel once the bar is full. Changing the range resets the
 * value to zero, and so does the control becoming visible. Pressing cancel only invokes
 * CancelEvent; stopping the work is up to whoever assigned the handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selnevel.RecordedVideoUtility.Logic.Util;

namespace Selnevel.RecordedVideoUtility.UI
{
    /// <summary>
    /// プログレスを表示するコントロール
    /// </summary>
    /// <date>2011-01-20</date>
    public partial class ProgressControl : UserControl
    {
        #region 構造体・列挙体宣言

        /// <summary>
        /// 実行している処理の種類を表す列挙体
        /// </summary>
        public enum Type
        {
            UpdateMovieList,    //!< ファイル一覧の更新中
            DownloadMovie,      //!< ファイルのダウンロード中
            DeleteMovie,        //!< ファイルの削除中
            ConvertToMov,       //!< MOV変換中
            UpdateDownloadStatus//!< ファイルのダウンロード状態の取得中
        }

        /// <summary>
        /// キャンセルイベントハンドラ
        /// </summary>
        public delegate void ProgressCancelledEventHandler();

        #endregion

        #region イベント

        /// <summary>
        /// キャンセルイベント
        /// </summary>
        public ProgressCancelledEventHandler CancelEvent { set; get; }

        #endregion

        #region プロパティ

        /// <summary>
        /// プログレスバーの最大値
        /// </summary>
        public double ProgressMaximum
        {
            get
            {
                return Control_ProgressBar_Progress.Maximum;
            }
            set
            {
                this.Control_ProgressBar_Progress.Maximum = value;
                // The reset goes through ProgressValue rather than the bar, so the deletion check
                // also runs. During DeleteMovie, setting a maximum of 0 disables the cancel button
                // at once, because 0 already equals the maximum.
                this.ProgressValue = 0;
            }
        }

        /// <summary>
        /// プログレスバー最小値
        /// </summary>
        /// <date>2011-01-20</date>
        public double ProgressMinimum
        {
            get
            {
                return Control_ProgressBar_Progress.Minimum;
            }
            set
            {
                this.Control_ProgressBar_Progress.Minimum = value;
                this.ProgressValue = 0;
            }
        }

        /// <summary>
        /// プログレスバーの値
        /// </summary>
        /// <date>2011-01-20</date>
        public double ProgressValue
        {
            get
            {
                return Control_ProgressBar_Progress.Value;
            }
            set
            {
                // The bar coerces the value into its range, so the check below reads the clamped
                // value. With Maximum 10, setting 12 stores 10 and counts as complete. Once
                // disabled, cancel stays disabled until ProgressType is set again.
                this.Control_ProgressBar_Progress.Value = value;

                //ファイル削除時
                if (this.progressType == Type.DeleteMovie)
                {
                    //進捗が最大を超えたら
                    if (this.Control_ProgressBar_Progress.Value >= this.Control_ProgressBar_Progress.Maximum)
                    {
                        //キャンセルボタンを無効
                        this.Control_Button_Cancel.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// 処理の種類
        /// </summary>
        /// <date>2011-01-20</date>
        public Type ProgressType
        {
            get
            {
                return this.progressType;
            }
            set
            {
                this.progressType = value;

                //表示文字列の追加部分を空にする
                this.Control_Label_MessageAppend.Visibility = Visibility.Visible;
                // Each type change first makes the extra text line visible, clears it and
                // re-enables the cancel button. State left over from a finished deletion therefore
                // does not carry into the next operation.
                this.Control_Label_MessageAppend.Content = String.Empty;
                this.Control_Button_Cancel.Visibility = Visibility.Visible;
                this.Control_Button_Cancel.IsEnabled = true;

                switch (this.progressType)
                {
                    case Type.ConvertToMov:
                        this.Control_Label_Message.Content = UtilFunction.GetResourceString("Other_MovConverting");
                        break;

                    case Type.DeleteMovie:
                        this.Control_Label_Message.Content = UtilFunction.GetResourceString("Other_Deleting");
                        break;

                    case Type.DownloadMovie:
                        this.Control_Label_Message.Content = UtilFunction.GetResourceString("Other_Downloading");
                        break;

                    case Type.UpdateMovieList:
                        // List and status updates hide the extra text line, so SetProgressText has
                        // no visible effect for them.
                        this.Control_Label_MessageAppend.Visibility = Visibility.Hidden;
                        this.Control_Label_Message.Content = UtilFunction.GetResourceString("Other_MovieListUpdating");
                        break;

                    case Type.UpdateDownloadStatus:
                        this.Control_Label_MessageAppend.Visibility = Visibility.Hidden;
                        this.Control_Label_Message.Content = UtilFunction.GetResourceString("Other_DownloadStateUpdating");
                        break;
                }
            }
        }

        #endregion

        #region private変数

        /// <summary>
        /// Initializing the field does not run the ProgressType setter. The message label is
        /// therefore not filled from resources until ProgressType is assigned.
        /// </summary>
        private Type progressType = Type.ConvertToMov;

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <date>2011-01-20</date>
        public ProgressControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// プログレスバー付近のテキストを設定する
        /// </summary>
        /// <param name="text"></param>
        /// <date>2011-01-20</date>
        public void SetProgressText(string text)
        {
            this.Control_Label_MessageAppend.Content = text;
        }

        /// <summary>
        /// キャンセルボタンの設定を行います
        /// </summary>
        /// <param name="visibility">可視状態</param>
        /// <date>2011-05-02</date>
        public void SetCancelButtonVisibility(Visibility visibility)
        {
            // A hidden button becomes visible again the next time ProgressType is assigned, so
            // call this after choosing the type.
            this.Control_Button_Cancel.Visibility = visibility;
        }

        /// <summary>
        /// キャンセル押下時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <date>2011-01-20</date>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Without a handler the click does nothing. The button is not disabled here, so
            // repeated clicks call the handler again.
            if (this.CancelEvent != null)
            {
                this.CancelEvent();
            }
        }
         
        /// <summary>
        /// 表示／非表示が変更されたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //表示に変更
            if (this.Visibility == Visibility.Visible)
            {
                //プログレスバーをリセット
                this.Control_ProgressBar_Progress.Value = 0;
            }
        }
    }
}
