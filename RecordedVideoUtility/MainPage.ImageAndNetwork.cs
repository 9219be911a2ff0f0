/*
 * Sizes the movie list and playback panels, shows still and decoded frames, and turns network
 * failures into user messages for the main page. Frames from the H264 decoder enter through
 * UpdateImage, which copies the pixel buffer and posts two dispatcher actions per frame: one shows
 * the image, the other advances the frame count and timeline. UpdateImageSource stores the shown
 * aspect ratio in showingImageProportion and reruns Page_Main_SizeChanged whenever it changes, so
 * layout follows the image. NetworkExcept_StartUp and NetworkExcept map a failed request to a
 * message code. On an authentication failure at startup the login control is opened, and
 * LoginWindowClosed then rebuilds the shared connection objects in RiUtilityGlobal and reruns
 * Page_Loaded.
 */
using System;
using System.Linq;
using System.Threading;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Logic;
using Selnevel.RecordedVideoUtility.Logic.Mov;
using Selnevel.RecordedVideoUtility.Logic.Network;
using Selnevel.RecordedVideoUtility.Logic.Util;
using Selnevel.RecordedVideoUtility.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Selnevel.RecordedVideoUtility
{
    /// <summary>
    /// MainPage の相互作用ロジック
    /// </summary>
    public partial class MainPage : Page
    {
        #region メソッド
        /// <summary>
        /// リストの高さを調整する
        /// 
        /// 2.1対応仕様
        /// </summary>
        private void AdjustMovieListHeight()
        {
            // initialize local values
            int filterHeight = int.Parse(this.FindResource("Other_Filter_Height").ToString());
            // Both heights are read from page resources as text, so a missing key or a non-integer
            // value throws here before any control is resized.
            int movieListHeight = int.Parse(this.FindResource("Other_MovieList_Height").ToString());

            // IsChecked is a nullable bool, so an indeterminate toggle state falls into the else
            // branch and hides the filter.
            if (Control_ToggleButton_Filter.IsChecked == true)
            {
                Control_Grid_Filter.Height = filterHeight;
                Control_Grid_Movie.Height = movieListHeight;
                // 一覧表データエリア領域高さを、一覧領域高さからフィルタ領域高さ分減算して変更する
                Control_Grid_Movie.RowDefinitions.ElementAt(1).Height = new GridLength(movieListHeight - 26);
                // The grid row, stack panel and border all lose the same 26 so they stay equal,
                // while the list view is 124 smaller; with a list height of 500 the row becomes
                // 474 and the list view 376.
                Control_StackPanel_Movie.Height = movieListHeight - 26;
                Control_Border_List.Height = movieListHeight - 26;
                Control_ListView_MovieList.Height = movieListHeight - 124;
            }
            else
            {
                // With the filter collapsed to zero its height is handed to the movie grid; with a
                // filter of 100 and a list of 500 the grid becomes 600 and the row 574.
                Control_Grid_Filter.Height = 0;
                Control_Grid_Movie.Height = filterHeight + movieListHeight;
                Control_Grid_Movie.RowDefinitions.ElementAt(1).Height = new GridLength(filterHeight + movieListHeight - 26);
                Control_StackPanel_Movie.Height = filterHeight + movieListHeight - 26;
                Control_Border_List.Height = filterHeight + movieListHeight - 26;
                // In this branch the list view height is the fixed value 495 and does not follow
                // the two resource heights.
                Control_ListView_MovieList.Height = 569 - 74;
            }

            // 選択状態のデータが表示されるようにスクロールを調整する
            if (Control_ListView_MovieList.SelectedItems.Count > 0)
            {
                // After the heights change, the first selected item is scrolled back into view so
                // the selection is not lost below the new bottom edge.
                Control_ListView_MovieList.ScrollIntoView(Control_ListView_MovieList.SelectedItem);
            }
        }

        /// <summary>
        /// ページのサイズが変更された時の処理
        /// 
        /// 2.1対応仕様
        /// </summary>
        /// <param name="sender">イベント発生元オブジェクト</param>
        /// <param name="e">イベント発生時の状態を格納したオブジェクト</param>
        private void Page_Main_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // 表示中の画像の縦横比を取得
            int expectImageWidth = (int)showingImageProportion.Width;
            // showingImageProportion is the ratio written by UpdateImageSource, 4 by 3 or 16 by 9,
            // not the pixel size of the image.
            int expectImageHeight = (int)showingImageProportion.Height;
            int expectMovieWidthMin = int.Parse(this.FindResource("Other_PlayMovie_Width_Min").ToString());
            int expectMovieWidthMax = int.Parse(this.FindResource("Other_PlayMovie_Width_16X9_Max").ToString());

            // Cross-multiplying tests for 4:3 without division: 4 by 3 gives 12 == 12 and picks
            // the 4X3 maximum, while 16 by 9 gives 48 != 36 and keeps the 16X9 maximum.
            if (expectImageWidth * 3 == expectImageHeight * 4)
            {
                expectMovieWidthMax = int.Parse(this.FindResource("Other_PlayMovie_Width_4X3_Max").ToString());
            }
            int expectImageWidthMin = int.Parse(this.FindResource("Other_Image_Width_Min").ToString());
            int expectImageHeightMin = int.Parse(this.FindResource("Other_Image_Height_Min").ToString());

            // The width left for the player is the page width minus the movie list panel, both
            // horizontal margins of the page grid and the left margin of the player panel.
            int expectMovieWidth = (int)(this.ActualWidth - (Control_Panel_Movie.ActualWidth + Control_Grid_Page.Margin.Left + Control_Grid_Page.Margin.Right + Control_Panel_PlayMovie.Margin.Left));
            // The minimum is applied before the maximum, so if the resources ever set a minimum
            // above the maximum, the maximum wins.
            expectMovieWidth = System.Math.Max(expectMovieWidth, expectMovieWidthMin);
            expectMovieWidth = System.Math.Min(expectMovieWidth, expectMovieWidthMax);

            // An odd width is rounded down to the next even number, so 801 becomes 800.
            if (expectMovieWidth % 2 != 0)
            {
                expectMovieWidth--;
            }

            // Only the visible player is resized; if neither the JPEG nor the H264 grid is
            // visible, the computed width is not used.
            if (Control_Grid_PlayJpeg.Visibility == Visibility.Visible)
            {
                // キャンバスサイズ(ウィンドウサイズに依存)から画像領域の左マージン、右マージンを考慮して、画像領域のサイズを取得
                int expectImageRegionWidth = expectMovieWidth - (int)(Control_Grid_Image.Margin.Left + Control_Grid_Image.Margin.Right);
                // The height follows the stored ratio with integer division: a region 640 wide
                // gives 640 * 9 / 16 = 360 at 16:9 and 640 * 3 / 4 = 480 at 4:3.
                int expectImageRegionHeight = expectImageRegionWidth * expectImageHeight / expectImageWidth;
          
                // 画像領域サイズが動画像領域の最小値以下になっていないかチェック
                // 最小値以下の場合は最小値に調整する
                expectImageRegionWidth = System.Math.Max(expectImageRegionWidth, expectImageWidthMin);
                // Each dimension is raised to its own minimum separately, so after clamping the
                // pair need not keep the stored ratio.
                expectImageRegionHeight = System.Math.Max(expectImageRegionHeight, expectImageHeightMin);

                // The difference between the new image height and the height last laid out is
                // positive when the image grows. The JPEG grid and the control grid margin below
                // both shift by this amount.
                int expectDiffrenceSpace = expectImageRegionHeight - (int)(this.Control_Grid_Image.ActualHeight);

                // The current top margin is read before it is replaced, because the new margin is
                // built from it.
                int expectRecordingTimeHeight = (int)this.Control_Grid_MovieControl.Margin.Top;

                this.Control_Panel_PlayMovie.Width = expectMovieWidth;
                this.Control_Grid_PlayMovie.Width = expectMovieWidth;
                this.Control_Border_PlayMovieTitle.Width = expectMovieWidth;
                this.Control_Border_PlayMovie.Width = expectMovieWidth;
                this.Control_Grid_PlayJpeg.Width = expectMovieWidth;
                // The JPEG grid grows or shrinks by exactly the change in image height, keeping
                // the space around the image constant.
                this.Control_Grid_PlayJpeg.Height = this.Control_Grid_PlayJpeg.ActualHeight + expectDiffrenceSpace;
                this.Control_Grid_Image.Width = expectImageRegionWidth;
                this.Control_Grid_Image.Height = expectImageRegionHeight;
                this.Control_Image_Jpeg.Width = expectImageRegionWidth;
                this.Control_Image_Jpeg.Height = expectImageRegionHeight;
                // Moving the control grid down by the same difference keeps the recording time and
                // controls directly under the resized image.
                this.Control_Grid_MovieControl.Margin = new Thickness(0, expectRecordingTimeHeight + expectDiffrenceSpace, 0, 0);
            }
            // H264用
            else if (Control_Grid_PlayH264.Visibility == Visibility.Visible)
            {
                // For H264 only the widths change; no image region or margin is recalculated in
                // this branch.
                this.Control_Panel_PlayMovie.Width = expectMovieWidth;
                this.Control_Grid_PlayMovie.Width = expectMovieWidth;
                this.Control_Border_PlayMovieTitle.Width = expectMovieWidth;
                this.Control_Border_PlayMovie.Width = expectMovieWidth;
                this.Control_Grid_PlayH264.Width = expectMovieWidth;
            }
        }

        /// <summary>
        /// 画像表示領域更新処理
        /// 
        /// 2.1対応仕様
        /// </summary>
        /// <param name="bitmapImage">BitmapSourceデータ</param>
        private void UpdateImageSource(BitmapSource bitmapImage)
        {
            // A null bitmap leaves the current image and the stored ratio unchanged.
            if (bitmapImage == null)
            {
                return;
            }

            Control_Image_Jpeg.Source = bitmapImage;

            // 表示中の画像の縦横比が変わっていた場合はウィンドウの縦横比を変更する
            if (showingImageProportion.Width * bitmapImage.Height != showingImageProportion.Height * bitmapImage.Width)
            {
                // Any image that is not exactly 4:3 is treated as 16:9 for layout.
                if (bitmapImage.Width * 3 == bitmapImage.Height * 4)
                {
                    showingImageProportion.Width = 4;
                    showingImageProportion.Height = 3;
                }
                else
                {
                    showingImageProportion.Width = 16;
                    showingImageProportion.Height = 9;
                }
                // The size handler reads neither argument, so passing nulls reruns the layout with
                // the new ratio.
                Page_Main_SizeChanged(null, null);
            }
        }


        /// <summary>
        /// 起動時の、ネットワーク例外処理を行う
        /// 
        /// 2.1対応仕様
        /// </summary>
        /// <param name="exception">例外オブジェクト</param>
        private void NetworkExcept_StartUp(Exception exception)
        {
            // A generic connection error is the default, used for non-WebException failures and
            // for any response or status not matched below.
            SDCardMessageBox.MessageCode messageCode = SDCardMessageBox.MessageCode.Error_Connection;

            if (exception is System.Net.WebException)
            {
                // exception.Responseがnullの場合があるのでチェック
                if ((((System.Net.WebException)exception).Response as System.Net.HttpWebResponse) != null)
                {
                    switch (((System.Net.HttpWebResponse)((System.Net.WebException)exception).Response).StatusCode)
                    {
                        // 認証失敗
                        case System.Net.HttpStatusCode.Unauthorized:
                        case System.Net.HttpStatusCode.ProxyAuthenticationRequired:
                            // An authentication failure is the only case that keeps the
                            // application usable: the page grid is disabled, the login control is
                            // opened, and the return skips the final disabling message.
                            messageCode = SDCardMessageBox.MessageCode.Warning_CameraAuthentication;
                            SDCardMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, messageCode, null);
                            Control_Grid_Page.IsEnabled = false;
                            // 認証画面を表示する
                            this.Dispatcher.Invoke(new Action(() => Control_UserControl_LoginControl.Open(true)), null);
                            return;
                        // Livescope APIの実行権限不正
                        case System.Net.HttpStatusCode.Forbidden:
                            // A Forbidden answer is reported as insufficient privilege.
                            messageCode = SDCardMessageBox.MessageCode.Warning_InsifficientPrivilege;
                            break;
                        case System.Net.HttpStatusCode.OK:
                            // レスポンスにエラーが返ってきたてた場合は、エラーメッセージを取得する
                            if (((System.Net.WebException)exception).Message.StartsWith("Livescope-Status:"))
                            {
                                // "Livescope-Status:" is 17 characters long, so this takes the
                                // three characters right after it; "Livescope-Status:501 ..."
                                // yields "501". The message must carry at least those three
                                // characters after the prefix.
                                switch (((System.Net.WebException)exception).Message.Substring(17, 3))
                                {
                                    // コンテンツのデータ形式が不正。想定外のデータであった
                                    case "501":
                                        // With a 501 status the user is told to restart.
                                        messageCode = SDCardMessageBox.MessageCode.Warning_UrgedRestart;
                                        break;
                                    // 動画撮影中以外実行不可
                                    case "508":
                                        // With a 508 status the user is told the privilege is
                                        // insufficient.
                                        messageCode = SDCardMessageBox.MessageCode.Warning_InsifficientPrivilege;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }

                // The transport status is checked after the HTTP status, so a timeout overrides
                // any code chosen above.
                switch (((System.Net.WebException)exception).Status)
                {
                    case System.Net.WebExceptionStatus.Timeout:
                        messageCode = SDCardMessageBox.MessageCode.Warning_UrgedRestart;
                        break;
                    default:
                        break;
                }
            }

            ((App)Application.Current).ShowMessageAndDisabled(messageCode);
        }

        /// <summary>
        /// 起動後の、ネットワーク例外処理を行う
        /// 
        /// 2.1対応仕様
        /// </summary>
        /// <param name="exception">例外オブジェクト</param>
        private void NetworkExcept(Exception exception)
        {
            // An exception that is not a WebException produces no message at all here, unlike the
            // startup handler.
            if (exception is System.Net.WebException)
            {
                // exception.Responseがnullの場合があるのでチェック
                if ((((System.Net.WebException)exception).Response as System.Net.HttpWebResponse) != null)
                {
                    switch (((System.Net.HttpWebResponse)((System.Net.WebException)exception).Response).StatusCode)
                    {
                        // 認証失敗
                        case System.Net.HttpStatusCode.Unauthorized:
                        case System.Net.HttpStatusCode.ProxyAuthenticationRequired:
                            // パスワード変更
                            ((App)Application.Current).ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Warning_PasswordChanged);
                            return;
                        // SDカードの存在確認でNotFound
                        case System.Net.HttpStatusCode.NotFound:
                            // A NotFound response only shows a message and leaves the application
                            // enabled.
                            SDCardMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, SDCardMessageBox.MessageCode.Warning_NotFoundSdData);
                            return;
                        case System.Net.HttpStatusCode.OK:
                            // レスポンスにエラーが返ってきたてた場合は、エラーメッセージを取得する
                            if (((System.Net.WebException)exception).Message.StartsWith("Livescope-Status:"))
                            {
                                // The status is read the same way as at startup, but here both 501
                                // and 508 lead to the restart message and disable the application.
                                switch (((System.Net.WebException)exception).Message.Substring(17, 3))
                                {
                                    // コンテンツのデータ形式が不正。想定外のデータであった
                                    case "501":
                                        ((App)Application.Current).ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Warning_UrgedRestart);
                                        return;
                                    // 動画撮影中以外実行不可
                                    case "508":
                                        ((App)Application.Current).ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Warning_UrgedRestart);
                                        return;
                                    default:
                                        break;
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }

                // The message text is compared exactly, so it is matched only when no earlier case
                // returned first.
                if (exception.Message == "Exmem : File Not Found")
                {
                    // データなしのポップアップ
                    SDCardMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, SDCardMessageBox.MessageCode.Warning_NotFoundSdData);
                    return;
                }

                // Any remaining WebException disables the application: a timeout asks for a
                // restart, and every other status reports a connection error.
                switch (((System.Net.WebException)exception).Status)
                {
                    case System.Net.WebExceptionStatus.Timeout:
                        // 再起動を促すメッセージ
                        ((App)Application.Current).ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Warning_UrgedRestart);
                        break;
                    default:
                        // ネットワークエラーメッセージ
                        ((App)Application.Current).ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Error_Connection);
                        break;
                }
            }
        }

        /// <summary>
        /// Handles the result of the login control. On success it validates the proxy port, builds
        /// new connection data, replaces the connection, card-status and camera objects in
        /// RiUtilityGlobal, updates the window title, re-enables the page and reruns Page_Loaded.
        /// On cancel it passes the host and user names with empty passwords to SetConnectionData
        /// and disables the application with a restart message.
        /// </summary>
        private void LoginWindowClosed(bool isOK)
        {
            if (isOK)
            {
                if (this.Control_UserControl_LoginControl.IsProxyAuthVersion)
                {
                    // ポート番号が正しくない時は再度認証画面を表示する
                    int number = 0;
                    // An empty or non-numeric port fails TryParse, and a number outside 1 to 65535
                    // is rejected, so "0", "70000" and "" all reopen the login control.
                    if (false == int.TryParse(this.Control_UserControl_LoginControl.PortNumber, out number) ||
                        number < 1 || 65535 < number)
                    {
                        // The warning is shown before the login control is reopened, and the
                        // return stops any connection data from being built.
                        this.Dispatcher.Invoke(new Action(() => SDCardMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, SDCardMessageBox.MessageCode.Warning_CouldNotConnect)), null);
                        this.Dispatcher.Invoke(new Action(() => Control_UserControl_LoginControl.Open()), null);

                        return;
                    }
                }

                // 再接続のための新規接続データを取得
                this.connectionDataForReconnect = new Common.NetWork.ConnectionData()
                {
                    HostName = this.Control_UserControl_LoginControl.HostName + (string.IsNullOrEmpty(this.Control_UserControl_LoginControl.PortNumber) ? string.Empty : ":" + this.Control_UserControl_LoginControl.PortNumber),
                    ConnectType = this.Control_UserControl_LoginControl.IsUseSSL ? Common.NetWork.ConnectionData.ConnectionType.Https : Common.NetWork.ConnectionData.ConnectionType.Http,
                    UserName = this.Control_UserControl_LoginControl.UserName,
                    Password = this.Control_UserControl_LoginControl.Password,
                    ProxyUserName = this.Control_UserControl_LoginControl.ProxyUserName,
                    ProxyPassword = this.Control_UserControl_LoginControl.ProxyPassword,
                };

                // The global connection data is set first because the card-status and camera
                // objects created next are built from it.
                RiUtilityGlobal.Instance.ConnectionData = new Common.NetWork.ConnectionData(this.connectionDataForReconnect);
                RiUtilityGlobal.Instance.CardStatus = new HttpCardCtrl(RiUtilityGlobal.Instance.ConnectionData);
                RiUtilityGlobal.Instance.CameraCommunicator = new CameraCommunicator(RiUtilityGlobal.Instance.ConnectionData);
                ((App)Application.Current).MainWindow.Title = ((App)Application.Current).MsgBoxEx.Caption + " - " + RiUtilityGlobal.Instance.ConnectionData.HostNameForWindowTitle;

                // The grid disabled by the startup error handler is re-enabled, and Page_Loaded
                // runs again to redo the startup steps with the new connection.
                Control_Grid_Page.IsEnabled = true;
                this.Page_Loaded(null, null);
            }
            else
            {
                // The host is joined with the port as in the success branch, so "camera" and
                // "8080" become "camera:8080", but both passwords are left empty.
                Common.NetWork.ConnectionData connectionDataWithoutPasswords = new Common.NetWork.ConnectionData()
                {
                    HostName = this.Control_UserControl_LoginControl.HostName + (string.IsNullOrEmpty(this.Control_UserControl_LoginControl.PortNumber) ? string.Empty : ":" + this.Control_UserControl_LoginControl.PortNumber),
                    ConnectType = this.Control_UserControl_LoginControl.IsUseSSL ? Common.NetWork.ConnectionData.ConnectionType.Https : Common.NetWork.ConnectionData.ConnectionType.Http,
                    UserName = string.IsNullOrEmpty(this.Control_UserControl_LoginControl.UserName) ? string.Empty : (this.Control_UserControl_LoginControl.UserName),
                    Password = string.Empty,
                    ProxyUserName = this.Control_UserControl_LoginControl.ProxyUserName,
                    ProxyPassword = string.Empty,
                };
                // The password-free data is handed to SetConnectionData before the application is
                // disabled.
                connectionDataWithoutPasswords.SetConnectionData();

                ((App)Application.Current).ShowMessageAndDisabled(SDCardMessageBox.MessageCode.Warning_UrgedRestart);
            }
        }

        /// <summary>
        /// Stops the player and resets the player area after an image could not be produced,
        /// showing the given message first unless it is None.
        /// </summary>
        private void CreateImageFailed(SDCardMessageBox.MessageCode messageCode)
        {
            // The player timer is stopped first so no further frame requests run while the
            // controls are being reset.
            this.StopPlayerTimer();

            if (messageCode != SDCardMessageBox.MessageCode.None)
            {
                // The overwrite question is shown only when no question is already open and the
                // background worker is idle.
                if (messageCode == SDCardMessageBox.MessageCode.Warning_OverwritingDifferentFormatImage)
                {
                    // 上書き警告メッセージ作成時は多重起動しない
                    if ((isShowOverWritingMessage == false) && (bgWorker.IsBusy == false))
                    {
                        // 上書き有無を聞くメッセージ
                        isShowOverWritingMessage = true;
                        // isShowOverWritingMessage is true only while ShowMessage runs, so a
                        // reentrant call made during that time skips the question.
                        SDCardMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, messageCode);
                        isShowOverWritingMessage = false;
                    }
                }
                else
                {
                    // エラー or 警告メッセージ
                    SDCardMessageBox.ShowMessage(((App)Application.Current).MsgBoxEx, messageCode);
                }
            }

            // The image and the recording time label are cleared.
            Control_Image_Jpeg.Source = null;
            Control_Label_RecTime.Content = UtilFunction.GetResourceString("Other_DateTimeNoData");

            // The label key depends on the selection: a single H264 item uses the file-number
            // title, and anything else uses the frame-number title. Both are filled with "-"
            // twice.
            string labelText = "Control_Label_FrameNumberTitle";
            if (Control_ListView_MovieList.SelectedItems.Count == 1)
            {
                IndexData data = (IndexData)Control_ListView_MovieList.SelectedItem;
                if (data.Codec == BaseMovieData.CodecType.H264)
                {
                    labelText = "Control_Label_FileNumberTitle";
                }
            }
            Control_Label_FrameNumber.Content = string.Format(UtilFunction.GetResourceString(labelText), "-", "-");

            // Every timeline, playback and snapshot control is disabled until a new image is
            // loaded.
            Control_Slider_Timeline.IsEnabled = false;
            Control_Button_ToTop.IsEnabled = false;
            Control_Button_FrameReverse.IsEnabled = false;
            Control_Button_QuickReverse.IsEnabled = false;
            Control_Button_PlayAndStop.IsEnabled = false;
            Control_Button_QuickForward.IsEnabled = false;
            Control_Button_FrameForword.IsEnabled = false;
            Control_Button_ToEnd.IsEnabled = false;

            Control_RadioButton_RealTime.IsEnabled = false;
            Control_RadioButton_Frame.IsEnabled = false;
            Control_Button_Snapshot.IsEnabled = false;
        }

        /// <summary>
        /// 画像の更新
        /// </summary>
        /// <param name="imageInfo"></param>
        public void UpdateImage(DecodedImageInfo imageInfo)
        {
            // デコードされていなければ処理しない
            if (imageInfo.imageBuffer == IntPtr.Zero)
            {
                // A zero pointer means no frame was decoded, so nothing is shown and no timing is
                // applied.
                return;
            }

            // デコーダーがなければ処理しない
            if (h264DecoderManager == null)
            {
                // The pointer is cleared before returning so this frame is not processed again.
                imageInfo.imageBuffer = IntPtr.Zero;
                return;
            }

            // The unmanaged pixels are copied into a managed array before any UI work, so the
            // posted actions only use the copy. If the copy fails, the frame is dropped silently.
            byte[] bmp = new byte[imageInfo.imageSize];
            try
            {
                System.Runtime.InteropServices.Marshal.Copy(imageInfo.imageBuffer, bmp, 0, imageInfo.imageSize);
                imageInfo.imageBuffer = IntPtr.Zero;
            }
            catch (Exception)
            {
                return;
            }
            // The display interval is at least 6 ms. While playing it is the frame duration minus
            // the decode time: 33 - 10 gives 23, while 33 - 30 = 3 is raised to 6.
            int decodedImageShowInterval = 6;
            if (isPlayH264)
            {
                // フレーム間隔からデコード時間を差し引いた表示間隔を取得
                decodedImageShowInterval = Math.Max((int)h264DecoderManager.GetFrameDuration() - imageInfo.decodeTime, 6);
            }

            // The decode id is captured now so each posted action can discard the frame if a
            // different decode has started by the time it runs.
            long decodeId = h264DecoderManager.DecodeId;
            // スレッド処理
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Each posted action rechecks that the decoder still exists, the decode is
                // unchanged and exactly one H264 item is selected, because any of these may change
                // before the dispatcher runs it.
                if (h264DecoderManager == null)
                {
                    return;
                }
                if (decodeId != h264DecoderManager.DecodeId)
                {
                    return;
                }
                if (Control_ListView_MovieList.SelectedItems.Count != 1)
                {
                    return;
                }
                IndexData movie = (IndexData)Control_ListView_MovieList.SelectedItem;
                if (movie.Codec != BaseMovieData.CodecType.H264)
                {
                    return;
                }

                // The stride is the buffer size divided by the height; a 1920 by 1080 Bgr24 frame
                // of 6220800 bytes gives 5760 bytes per row.
                UpdateImageSource(BitmapSource.Create(imageInfo.width, imageInfo.height
                                , 96d, 96d
                                , System.Windows.Media.PixelFormats.Bgr24, null
                                , bmp, imageInfo.imageSize / imageInfo.height));

                // The current frame count indexes the frame time list. A missing list, or an index
                // past its end, leaves the time label unchanged.
                int index = h264DecoderManager.CurrentFrameCount;
                DateTime[] frameTimeList = h264DecoderManager.GetFrameTimeList();
                if (frameTimeList != null && frameTimeList.Length > index)
                {
                    // DateOffset is applied in hours by converting it to minutes, so an offset of
                    // 9 adds 540 minutes.
                    DateTime recTime = frameTimeList[index].AddMinutes(movie.DateOffset * 60d);
                    Control_Label_RecTime.Content = UtilFunction.GetDateTimeString(recTime);
                }

                // For a movie not fully downloaded and playing, shown frames are counted, and the
                // buttons for going back are enabled only from the second shown frame on.
                if (movie.PcExist != IndexData.DownloadedType.COMPLETE && isPlayH264)
                {
                    h264DecoderManager.DisplayedFrameCount++;
                    if (h264DecoderManager.DisplayedFrameCount > 1)
                    {
                        Control_Button_ToTop.IsEnabled = true;
                        Control_Button_FrameReverse.IsEnabled = true;
                    }
                }

                if (!isPlayH264)
                {
                    this.OperatePlayH264CheckBoxEnable();
                }
            }));

            // The calling thread sleeps between the two posts; together with the final 5 ms sleep
            // the total wait equals the display interval, so 23 ms splits into 18 and 5.
            System.Threading.Thread.Sleep(decodedImageShowInterval - 5);

            // スレッド処理
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (h264DecoderManager == null)
                {
                    return;
                }
                if (decodeId != h264DecoderManager.DecodeId)
                {
                    return;
                }
                if (Control_ListView_MovieList.SelectedItems.Count != 1)
                {
                    return;
                }
                IndexData movie = (IndexData)Control_ListView_MovieList.SelectedItem;
                if (movie.Codec != BaseMovieData.CodecType.H264)
                {
                    return;
                }
                // The second action advances the current frame count by one after the frame has
                // been shown.
                int count = h264DecoderManager.CurrentFrameCount;
                count++;
                h264DecoderManager.CurrentFrameCount = count;
                // For a fully downloaded movie the slider steps on every frame. At the end frame
                // it steps once more while playing with room left, and otherwise decoding and the
                // timer stop.
                if (movie.PcExist == IndexData.DownloadedType.COMPLETE)
                {
                    if (count >= h264DecoderManager.EndFrameCount)
                    {
                        if (isPlayH264)
                        {
                            h264DecoderManager.StopDecode();
                        }
                        if (isPlayH264 && Control_Slider_Timeline.Maximum > Control_Slider_Timeline.Value)
                        {
                            Control_Slider_Timeline.Value += 1;
                        }
                        else
                        {
                            h264DecoderManager.StopDecode();
                            this.StopPlayerTimer();
                        }
                    }
                    else
                    {
                        Control_Slider_Timeline.Value += 1;
                    }
                }
                else
                {
                    // For a movie not fully downloaded, only the end frame matters: decoding
                    // stops, and while playing the slider steps on unless it is already at its
                    // maximum, in which case the timer stops.
                    if (count >= h264DecoderManager.EndFrameCount)
                    {
                        h264DecoderManager.StopDecode();

                        if (isPlayH264)
                        {
                            if (Control_Slider_Timeline.Maximum == Control_Slider_Timeline.Value)
                            {
                                this.StopPlayerTimer();
                            }
                            else
                            {
                                Control_Slider_Timeline.Value += 1;
                            }
                        }
                    }
                }

                // While not playing, the checkbox state is reevaluated after each frame step.
                if (!isPlayH264)
                {
                    this.OperatePlayH264CheckBoxEnable();
                }
            }));
            // This final sleep completes the display interval, so the next frame is not handled
            // before both actions have had their time.
            System.Threading.Thread.Sleep(5);
        }

        #endregion メソッド
    }
}
