/*
 * Wraps a WPF Slider as an integer timeline and reports changes through the SliderValueChanged
 * delegate. The constructor forces whole-number steps, and the Value setter clamps into the
 * slider's range. Mouse-up and Left/Right key-up handlers round the value and notify. Every
 * notification goes through one method, which stays silent whenever the thumb reports that it is
 * being dragged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selnevel.RecordedVideoUtility.Logic.Mov;

namespace Selnevel.RecordedVideoUtility.UI
{
    /// <summary>
    /// タイムラインを表示するUserControl
    /// </summary>
    /// <date>2010-12-06</date>
    public partial class MovieTimelineControl : UserControl
    {
        /// <summary>
        /// デリゲート定義（スライダーのコントロール変更のイベント用）
        /// </summary>
        /// <date>2010-12-06</date>
        public delegate void SliderValueChangedDelegate();

        /// <summary>
        /// デリゲート（スライダーの値変更イベント）
        /// </summary>
        /// <date>2010-12-06</date>
        public SliderValueChangedDelegate SliderValueChanged;

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <date>2010-12-06</date>
        public MovieTimelineControl()
        {
            // Tick spacing 1 with snapping enabled keeps the slider on whole numbers. SmallChange
            // 1 makes each arrow-key press move one step.
            InitializeComponent();
            //スライダーの目盛単位を1にする
            this.Control_Slider_Timeline.TickFrequency = 1;
            //スライダーのショートカットを1に設定
            this.Control_Slider_Timeline.SmallChange = 1;
            //IsSnapToTickEnabledを強制にTrueにする
            this.Control_Slider_Timeline.IsSnapToTickEnabled = true;
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// スライダーの最小値を取得、設定する
        /// </summary>
        /// <date>2010-12-06</date>
        public int Minimum
        {
            get
            {
                // The int properties truncate the slider's double values; with snapping on, these
                // are normally whole numbers already.
                return (int)Control_Slider_Timeline.Minimum;
            }
            set
            {
                Control_Slider_Timeline.Minimum = value;
            }
        }

        /// <summary>
        /// スライダーの最大値を取得、設定する
        /// </summary>
        /// <date>2010-12-06</date>
        public int Maximum
        {
            get
            {
                return (int)Control_Slider_Timeline.Maximum;
            }
            set
            {
                Control_Slider_Timeline.Maximum = value;
            }
        }

        /// <summary>
        /// スライダーの値を取得、設定する
        /// </summary>
        /// <date>2010-12-06</date>
        public int Value
        {
            get
            {
                return (int)Control_Slider_Timeline.Value;
            }
            set
            {
                // Out-of-range values are clamped rather than rejected. With Minimum 0 and Maximum
                // 100, setting 150 stores 100 and -5 stores 0. Listeners are notified even when
                // the stored value did not change.
                if (Control_Slider_Timeline.Maximum < value)
                {
                    Control_Slider_Timeline.Value = Control_Slider_Timeline.Maximum;
                }
                else if (Control_Slider_Timeline.Minimum > value)
                {
                    Control_Slider_Timeline.Value = Control_Slider_Timeline.Minimum;
                }
                else
                {
                    Control_Slider_Timeline.Value = value;
                }
                Control_Slider_Timeline_ValueChanged();

            }

        }

        #endregion

        #region プライベートイベント

        /// <summary>
        /// マウスを押した時の処理
        /// </summary>
        /// <param name="sender">イベント発生元のオブジェクト</param>
        /// <param name="e">イベント引数</param>
        /// <date>2010-12-06</date>
        private void Control_Slider_Timeline_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //スライドバーのドラッグを始まる
        }

        /// <summary>
        /// マウス左ボタンを離した後処理
        /// </summary>
        /// <param name="sender">イベント発生元のオブジェクト</param>
        /// <param name="e">イベント引数</param>
        /// <date>2010-12-06</date>
        private void TimelineSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Rounding after a click or drag pins the value to the nearest whole number before
            // listeners read it.
            Control_Slider_Timeline.Value = (int)Math.Round(Control_Slider_Timeline.Value);

            Control_Slider_Timeline_ValueChanged();
        }

        /// <summary>
        /// ドラッグを開始した時の処理
        /// </summary>
        /// <param name="sender">イベント発生元のオブジェクト</param>
        /// <param name="e">イベント引数</param>
        /// <date>2010-12-06</date>
        private void Control_Slider_Timeline_ThumbMouseDown(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            //スライドバーのドラッグを始まる
        }

        /// <summary>
        /// キーを押した時の処理
        /// </summary>
        /// <param name="sender">イベント発生元のオブジェクト</param>
        /// <param name="e">イベント引数</param>
        /// <date>2010-12-06</date>
        private void TimelineSlider_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Left, Right and Tab pass through. Every other key, including Up, Down, Home,
            // End and the page keys, is marked handled so the slider never acts on it.
            switch (e.Key)
            {
                case Key.Left:
                case Key.Right:
                    break;
                case Key.Tab:
                    break;
                default:
                    e.Handled = true;
                    break;
            }

        }

        /// <summary>
        /// キーを離した時の処理
        /// </summary>
        /// <param name="sender">イベント発生元のオブジェクト</param>
        /// <param name="e">イベント引数</param>
        /// <date>2010-12-06</date>
        private void TimelineSlider_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Notification happens on key release. Holding an arrow key moves the slider
                // through auto-repeat but reports only once, when the key is released.
                case Key.Left:
                case Key.Right:
                    Control_Slider_Timeline_ValueChanged();
                    break;
            }

        }

        #endregion

        #region プライベートメソッド

        /// <summary>
        /// スライダー変更時の関数
        /// </summary>
        /// <date>2010-12-06</date>
        private void Control_Slider_Timeline_ValueChanged()
        {
            // Nothing happens when no listener is attached.
            if (Control_Slider_Timeline.IsThumbDragging == false)
            {
                if (this.SliderValueChanged != null)
                {
                    this.SliderValueChanged();
                }
            }
        }

        #endregion
    }
}
