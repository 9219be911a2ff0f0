/*
 * Shows up to eight privacy masks as rectangles over a panorama view, lets the user select one,
 * and on cameras with pan/tilt lets the user drag the selected mask to a new pan and tilt. Camera
 * replies come in through two methods: CameraInformationCompleted records the current pan, tilt
 * and zoom and their limits, and AdminGetCompleted parses per-mask value lists and raises
 * MaskInfoUpdated once for every mask. That event first runs SetMaskInfo, which merges the data
 * into maskInfos, and then SetMaskToRectangle, which converts the merged entry to control
 * coordinates and places the matching Rectangle. The selection index, the maskInfos array and the
 * drag fields are shared by the drag handlers, the focus control and the parent, which is told
 * about changes through the public events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Selnevel.Common.NetWork.AdminSet;
using System.Windows.Media;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Control;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.Mask
{
    /// <summary>
    /// SelectMaskPanoramaControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectMaskPanoramaControl : PanoramaControl
    {
        #region 定数
        /// <summary>
        /// マスク矩形の太さ
        /// </summary>
        private const double MASK_RECT_THICKNESS = 1.5;

        /// <summary>
        /// フォーカスコントロールの太さ
        /// </summary>
        private const double FOCUS_RECT_THICKNESS = 1.0;

        /// <summary>
        /// 可視範囲矩形の太さ
        /// </summary>
        private const double VISIBLE_RECT_THICKNESS = 1.5;

        /// <summary>
        /// マスク数
        /// </summary>
        private const int MASK_COUNT = 8;

        #endregion

        #region フィールド
        /// <summary>
        /// マスクコントロールへの参照を配列に一時保持し、配列で使いまわすためのフィールド
        /// </summary>       
        Rectangle[] maskControls;

        /// <summary>
        /// ドラッグ中のMaskInfoを保持するフィールド
        /// </summary>
        private MaskInfo dragMaskInfo;

        /// <summary>
        /// 「MaskInfo」
        /// 注釈：施設管理者ツールにおけるカメラから取得したマスクの情報
        /// </summary>
        protected MaskInfo[] maskInfos = new MaskInfo[MASK_COUNT];

        /// <summary>
        /// 「選択」
        /// 注釈：「ドラッグ＆ドロップ」、「マスク領域の追加」、「削除」などの操作で使い、操作対象のイメージを差し示しているフィールド。
        /// </summary>
        private int select = -1;

        /// <summary>
        /// "ドラッグ中かどうか"を返すプロパティ
        /// </summary>
        private bool IsDragging
        {
            get
            {
                // A drag counts as active only while dragPoint holds real coordinates and
                // dragMaskInfo is set. DragLeft resets both, and NaN marks the idle point, so
                // either reset alone ends the drag state.
                return (!double.IsNaN(this.dragPoint.X) && !double.IsNaN(this.dragPoint.Y) && this.dragMaskInfo != null);
            }
        }
        /// <summary>
        /// マウスボタンプレスした位置を保持するフィールド
        /// </summary>
        private Point dragPoint = new Point(double.NaN, double.NaN);

        /// <summary>
        /// ドラッグ終了後にパン・チルト制御の操作権を要求中かどうかを保持するフィールド
        /// </summary>
        public bool IsGettingControlRightToDrag = false;

        /// <summary>
        /// ドラッグ開始前のマスク情報（操作権を取得できなかった時に戻すための情報）
        /// </summary>
        public MaskInfo BeforeDragMaskInfo;

        /// <summary>
        /// 表示中のパンの値を保持するフィールド
        /// </summary>
        private int currentPan = int.MinValue;

        /// <summary>
        /// 表示中のチルトの値を保持するフィールド
        /// </summary>
        private int currentTilt = int.MinValue;

        /// <summary>
        /// 表示中のズームの値を保持するフィールド
        /// </summary>
        private int currentZoom = int.MinValue;

        /// <summary>
        /// パンの最小値を保持するフィールド
        /// </summary>
        private int currentPanLimitMin = int.MinValue;

        /// <summary>
        /// パンの最大値を保持するフィールド
        /// </summary>
        private int currentPanLimitMax = int.MinValue;

        /// <summary>
        /// チルトの最小値を保持するフィールド
        /// </summary>
        private int currentTiltLimitMin = int.MinValue;

        /// <summary>
        /// チルトの最大値を保持するフィールド
        /// </summary>
        private int currentTiltLimitMax = int.MinValue;

        /// <summary>
        /// ズームの最小値を保持するフィールド
        /// </summary>
        private int currentZoomLimitMin = int.MinValue;

        /// <summary>
        /// ズームの最大値を保持するフィールド
        /// </summary>
        private int currentZoomLimitMax = int.MinValue;

        /// <summary>
        /// パン・チルト制御可能カメラかどうかを保持するフィールド
        /// </summary>
        private bool currentControlablePT = true;

        /// <summary>
        /// 防振機能の制御状態を保持するフィールド
        /// </summary>
        private int currentISMode = (int)MaskInfo.ISMode.Off;

        /// <summary>
        /// ドラッグ中でなければtrue
        /// </summary>
        private bool isPreview = true;

        /// <summary>
        /// 初回のカメラ情報読み込み前であればtrue
        /// </summary>
        private bool isFirstCameraInfoLoading = false;


        #endregion

        #region Delegate宣言

        /// <summary>
        /// MaskInfo更新メソッドDelegate宣言
        /// </summary>
        public event UpdateMaskInfoCompleted MaskInfoUpdated;

        /// <summary>
        /// パン・チルト制御の可・不可更新メソッドDelegate宣言
        /// </summary>
        public event UpdateControlablePTStateCompleted ControlablePTStateUpdated;

        /// <summary>
        /// マスクが選択された時のメソッドDelegate宣言
        /// </summary>
        public event SelectMaskCompleted MaskSelected;

        /// <summary>
        /// マスクがドラッグで移動された時のメソッドDelegate宣言
        /// </summary>
        public event DragMoveMaskCompleted MaskDragMoved;

        /// <summary>
        /// マスクのドラッグが終了した時のメソッドDelegate宣言
        /// </summary>
        public event DragLeaveMaskCompleted MaskDragLeft;

        /// <summary>
        /// マスク選択変更させるユーザー操作開始時のメソッドDelegate宣言
        /// </summary>
        public event ChangeMaskSelectionByUserDelegate StartMaskSelectionByUser;

        /// <summary>
        /// マスク選択が変更されたときのメソッドDelegate宣言
        /// </summary>
        public event ChangeMaskSelectionByUserDelegate MaskSelectionCompletedByUser;

        /// <summary>
        /// マスク情報更新メソッドデリゲート
        /// </summary>
        /// <param name="info">更新するマスク情報</param>
        /// <param name="maskNum">更新するマスクの番号（0～7で指定。不明はマイナスを指定）</param>
        /// <param name="getItem">どの情報を更新するかを指定するフラグ</param>
        public delegate void UpdateMaskInfoCompleted(MaskInfo info, int maskNum, MaskInfo.ItemFlag getItem);

        /// <summary>
        /// パン・チルト制御の可・不可更新メソッドデリゲート
        /// </summary>
        /// 
        /// <param name="isControlable">更新する可不可情報</param>
        public delegate void UpdateControlablePTStateCompleted(bool isControlable);

        /// <summary>
        /// マスクが選択された情報取得デリゲート
        /// </summary>
        /// <param name="info">選択されたマスク情報</param>
        public delegate void SelectMaskCompleted(MaskInfo info);

        /// <summary>
        /// マスクドラッグ中の親への通知メソッドデリゲート
        /// </summary>
        /// <param name="info">更新するマスク情報</param>
        /// <param name="setItem">どの情報を更新するかを指定するフラグ</param>
        public delegate void DragMoveMaskCompleted(MaskInfo info, MaskInfo.ItemFlag setItem);

        /// <summary>
        /// マスクドラッグ終了の親への通知メソッドデリゲート
        /// </summary>
        public delegate void DragLeaveMaskCompleted();

        /// <summary>
        /// マスク選択変更させるユーザー操作開始デリゲート
        /// </summary>
        public delegate void ChangeMaskSelectionByUserDelegate();

        #endregion

        #region プロパティ

        /// <summary>
        /// フォーカスしているマスクの番号を返す、セットするプロパティ
        /// </summary>
        public int Select
        {
            // A stored value outside 0 to MASK_COUNT-1 is reported as -1, so callers see a single
            // "no selection" value even when the setter was given some other out-of-range number.
            get
            {
                // 範囲外のときは、-1を返す
                if (this.select < 0 || this.select >= MASK_COUNT)
                {
                    return -1;
                }
                // 表示しているマスクが存在する場合はselectの値を返す
                return this.select;
            }

            // Every assignment, including assigning the current value again, repositions the focus
            // frame and raises MaskSelected. SetMaskToRectangle relies on this self-assignment to
            // restore the z-order and focus after another mask changes.
            set
            {
                // 現在のマスクレイヤーを後ろに戻す処理
                if (0 <= this.select && this.select < MASK_COUNT && this.select != value)
                {
                    // The previously selected mask drops back to z-index 0 only when the selection
                    // really changes, so reassigning the same index leaves it on top.
                    Canvas.SetZIndex(maskControls[this.select], 0);
                }

                // The raw value is stored before the range check, so an out-of-range value is kept
                // here and is only hidden by the getter.
                this.select = value;

                // 現在選択中のマスクのレイヤーを最前面に移して、フォーカスを表示する処理
                // フォーカスするマスクの番号が範囲内かどうか
                if (0 <= value && value < MASK_COUNT)
                {
                    // The focus frame surrounds the mask with FOCUS_RECT_THICKNESS on each side.
                    // For example, a mask at margin (10,20) sized 30x40 gives a focus rect of
                    // (9,19,32,42). GetMaskInfoFromFocusCtrl undoes this by shrinking the rect by
                    // 1.
                    this.Control_CommonControl_Focus.RectValue = new System.Windows.Rect(
                    maskControls[value].Margin.Left - FOCUS_RECT_THICKNESS,
                    maskControls[value].Margin.Top - FOCUS_RECT_THICKNESS,
                    maskControls[value].Width + (FOCUS_RECT_THICKNESS * 2),
                    maskControls[value].Height + (FOCUS_RECT_THICKNESS * 2));
                    this.Control_CommonControl_Focus.Visibility = Visibility.Visible;
                    // Z-index 1 lifts the selected mask above the others, which stay at 0, so
                    // where masks overlap the selected one is drawn in front.
                    Canvas.SetZIndex(maskControls[value], 1);

                    // マスク情報更新メソッドの呼出
                    if (this.MaskSelected != null)
                    {
                        // Listeners receive the reference held in maskInfos for that slot, which
                        // may be null if the slot was emptied.
                        this.MaskSelected(this.maskInfos[value]);
                    }
                }
                else
                {
                    // With no valid selection, the focus frame is hidden and listeners are given
                    // null.
                    this.Control_CommonControl_Focus.Visibility = Visibility.Hidden;

                    // マスク情報更新メソッドの呼出
                    if (this.MaskSelected != null)
                    {
                        this.MaskSelected(null);
                    }

                }
            }
        }

        /// <summary>
        /// 表示中のマスク枚数を返すプロパティ
        /// </summary>
        public int VisibleMaskCount
        {
            get
            {
                // Counts rectangles by their Visibility, which SetMaskToRectangle switches, rather
                // than by maskInfos entries. AddMaskRectangle uses the same test to find a free
                // slot.
                int maskCount = 0;
                foreach (Rectangle rectangle in this.maskControls)
                {
                    // マスクが表示されているかどうか
                    if (rectangle.Visibility == Visibility.Visible)
                    {
                        maskCount++;
                    }
                }
                return maskCount;
            }
        }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SelectMaskPanoramaControl()
        {
            // InitializeComponent must run first, because the array built below reads the named
            // rectangles that it creates.
            InitializeComponent();

            // Index i of maskControls is mask number i everywhere: maskInfos, the maskNum argument
            // of MaskInfoUpdated and Select all use the same numbering.
            this.maskControls = new Rectangle[]{
                this.Control_Rectangle_Mask1,
                this.Control_Rectangle_Mask2,
                this.Control_Rectangle_Mask3,
                this.Control_Rectangle_Mask4,
                this.Control_Rectangle_Mask5,
                this.Control_Rectangle_Mask6,
                this.Control_Rectangle_Mask7,
                this.Control_Rectangle_Mask8};

            Array.Resize(ref this.maskControls, MASK_COUNT);

            // 各デリゲートへメソッドの登録
            this.MaskInfoUpdated += this.SetMaskInfo;
            // The order of these two handlers matters. SetMaskInfo updates maskInfos first, and
            // SetMaskToRectangle then reads that updated entry rather than its own info argument.
            this.MaskInfoUpdated += this.SetMaskToRectangle;
            // Both area events redraw the visible-area border. A change in the movable area also
            // re-places all eight masks, because SetMaskToRectangle does nothing until
            // movableAreaInfo is filled.
            this.VisibleAreaInfoUpdated += this.UpdateVisibleArea;
            this.MovableAreaInfoUpdated += this.UpdateVisibleArea;
            this.MovableAreaInfoUpdated += this.UpdateAllMaskRectangle;
            // Changes to pan/tilt capability attach or detach the focus control's drag handlers
            // through SetFocusCtrlMovable.
            this.ControlablePTStateUpdated += this.SetFocusCtrlMovable;

            // パン・チルト・ズームのマスクを配置するcanvasを制限する枠を包含しているパネルのLoadedイベント
            this.Control_CommonControl_Focus.Loaded += Control_CommonControl_Focus_Loaded;

            // Marks that the first camera information has not yet been handled.
            // CameraInformationCompleted uses this to set the fixed values only once for cameras
            // without pan/tilt.
            this.isFirstCameraInfoLoading = true;
        }

        /// <summary>
        /// コントロールに対してレイアウトと描画が完了した時に発生するイベント
        /// </summary>
        private void PanoramaControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaches itself, so the reset below runs only for the first Loaded event and not
            // each time the control is loaded again.
            this.Loaded -= this.PanoramaControl_Loaded;

            // 初期値を戻すメソッド
            this.SetPanoramaImage(null);    // 画像
            // Going through the setter hides the focus frame and raises MaskSelected(null).
            this.Select = -1;               // マスク選択状態

            // The negative margin shifts the focus border outward by its own thickness, so it is
            // drawn just outside the mask edge.
            this.Control_CommonControl_Focus.Margin = new Thickness(-1 * FOCUS_RECT_THICKNESS);         // フォーカス
            this.Control_CommonControl_Focus.BorderThickness = FOCUS_RECT_THICKNESS;
            this.Control_CommonControl_Focus.BorderBrush = (SolidColorBrush)this.FindResource("Resources_Brush_FocusBrush");
        }

        /// <summary>
        /// パン・チルト・ズームのマスクを配置するFocusコントロールを制限する枠を包含しているパネルの
        /// Loadedイベントメソッド
        /// </summary>
        private void Control_CommonControl_Focus_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once. The first layout sets the idle movable region, which covers the whole
            // clip area because no drag is in progress yet.
            this.Control_CommonControl_Focus.Loaded -= this.Control_CommonControl_Focus_Loaded;
            this.UpdateFocusCtrlMovableRegion();
        }
        
        /// <summary>
        /// Focusコントロール内でドラッグが始まった時のイベントメソッド
        /// （注：プレビューするとき）
        /// </summary>
        private void Control_CommonControl_Focus_DragEntered()
        {
            // The press point is kept in this control's coordinates. DragMoved measures every
            // later mouse position against this point, not against the previous move.
            this.dragPoint = Mouse.GetPosition(this);
            this.dragMaskInfo = this.GetMaskInfoFromFocusCtrl(); // Control_CommonControl_Focusにドラッグ前の表示情報が入っている(dragMaskInfoに記録して枠外に移動してその値が書き換わっても、ドラッグ前の情報を残しておく)
            this.BeforeDragMaskInfo = (MaskInfo)this.dragMaskInfo.Clone();   // 施設管理者ツールからドラッグした時ハードウエアから操作権を取得できなければ戻す情報を保持しておく
            // Shows the pan/tilt frame of the selected mask while dragging. DragLeft hides it
            // again by passing null.
            this.DrawPanTiltRectangle(this.maskInfos[this.Select]);
            // Must come after the assignments above, because UpdateFocusCtrlMovableRegion narrows
            // the region only while IsDragging is true.
            this.UpdateFocusCtrlMovableRegion();

            // Setting isPreview to false is what lets DragLeft do its cleanup. A DragLeft without
            // a preceding DragEntered does nothing.
            this.isPreview = false;
        }


        /// <summary>
        /// Focusコントロール内でドラッグ終了したときのイベントメソッド
        /// （注：ドラッグが完了したとき）
        /// </summary>
        private void Control_CommonControl_Focus_DragLeft()
        {
            if (!this.isPreview)
            {
                this.isPreview = true;

                // Clearing both fields ends IsDragging, so the movable-region update below
                // restores the full clip area.
                this.dragPoint = new Point(double.NaN, double.NaN);
                this.dragMaskInfo = null;
                this.DrawPanTiltRectangle(null);
                this.UpdateFocusCtrlMovableRegion();

                if (this.MaskDragLeft != null)
                {
                    // The flag is raised before the parent is told, so a later reply to
                    // ClaimControlRightCompleted or ControlRightExcept can roll back to
                    // BeforeDragMaskInfo. With no MaskDragLeft subscriber the flag stays false and
                    // no rollback can happen.
                    this.IsGettingControlRightToDrag = true;    // ドラッグで操作権を要求しているフラグ
                    this.MaskDragLeft();
                }

            }
        }

        /// <summary>
        /// Focusコントロール内で、ドラッグ中のイベントメソッド
        /// （注：プレビュー）
        /// </summary>
        private void Control_CommonControl_Focus_DragMoved()
        {
            // Move events that arrive with no drag state, for example after DragLeft, are ignored.
            if (!this.IsDragging)
            {
                return;
            }

            // ドラッグのために複数回の角度計算が必要になり、かつ角度から座標に戻す演算の誤差が出て、!dragPoint値と座標値がフィードバックして、ズレていくのを回避する
            Rect dragPointInDegree = this.CtrlToDegree(new Rect(
                dragPoint.X,
                dragPoint.Y,
                0, 0));
            // Both points are turned into zero-size rects so that CtrlToDegree converts a single
            // position; only Left and Top are read from the results.
            Rect mousePointInDegree = this.CtrlToDegree(new Rect(
                Mouse.GetPosition(this).X,
                Mouse.GetPosition(this).Y,
                0, 0));

            // The offset is measured from the original press point, not the last move. A start of
            // 100 and a current position of 130 in degree units gives 30 every time the mouse
            // rests there, so repeated events cannot drift.
            double movePositinX = mousePointInDegree.Left - dragPointInDegree.Left;
            double movePositinY = mousePointInDegree.Top - dragPointInDegree.Top;

            // The offset is added to dragMaskInfo, the values captured when the drag began, and
            // then rounded. For example, Pan 500 plus 30.4 gives 530.
            int draggedPan = (int)(Math.Round(this.dragMaskInfo.Pan + movePositinX));
            int draggedTilt = (int)(Math.Round(this.dragMaskInfo.Tilt + movePositinY));

            // X座標（パン値）を許容範囲内（画角が重複していない範囲内）に収める
            draggedPan = Math.Max(draggedPan, this.movableAreaInfo.PanMin);
            // Max followed by Min clamps the value into [PanMin, PanMax]. With limits of -1000 and
            // 1000, a computed 1200 becomes 1000. If PanMin were greater than PanMax, the result
            // would be PanMax.
            draggedPan = Math.Min(draggedPan, this.movableAreaInfo.PanMax);

            // Y座標（チルト値）を許容範囲内（画角が重複していない範囲内）に収める
            draggedTilt = Math.Max(draggedTilt, this.movableAreaInfo.TiltMin);
            // Tilt is clamped the same way, into [TiltMin, TiltMax].
            draggedTilt = Math.Min(draggedTilt, this.movableAreaInfo.TiltMax);

            // The selected entry in maskInfos is changed in place before the events are raised, so
            // DrawPanTiltRectangle and every listener see the new values.
            this.maskInfos[this.Select].Pan = draggedPan;
            this.maskInfos[this.Select].Tilt = draggedTilt;

            this.DrawPanTiltRectangle(this.maskInfos[this.Select]);

            // マスク情報更新メソッドの呼出
            if (this.MaskInfoUpdated != null)
            {
                // Raised through MaskInfoUpdated so that SetMaskInfo and SetMaskToRectangle move
                // the mask rectangle and its focus frame. Only Pan and Tilt are flagged.
                this.MaskInfoUpdated(
                    this.maskInfos[this.Select],
                    this.Select,
                    MaskInfo.ItemFlag.Pan | MaskInfo.ItemFlag.Tilt);
            }

            // ドラッグ時マスク情報更新メソッドの呼出
            if (this.MaskDragMoved != null)
            {
                // MaskDragMoved lets the parent follow the drag live, using the same object and
                // flags.
                this.MaskDragMoved(
                    this.maskInfos[this.Select],
                    MaskInfo.ItemFlag.Pan | MaskInfo.ItemFlag.Tilt);
            }
        }

        /// <summary>
        /// カメラ情報取得メソッドオーバーライド
        /// </summary>
        /// <param name="cameraInfo">取得したカメラ情報</param>
        public override void CameraInformationCompleted(CameraInformation cameraInfo)
        {
            // カメラ情報から制御情報を解析
            MovableAreaInfo movableArea = new MovableAreaInfo();

            // The capability comes from the last SetControlablePT call. Cameras without pan/tilt
            // never query the keys below.
            if (this.currentControlablePT)  // パン・チルト制御可能カメラかどうか
            {
                #region パン・チルトカメラの処理
                // 施設管理者ツールはカメラ1固定
                string[] getKeys = { "c.1.pan", 
                                       "c.1.pan.limit.min",
                                       "c.1.pan.limit.max",
                                       "c.1.tilt.limit.min", 
                                       "c.1.tilt.limit.max",
                                       "c.1.tilt",
                                       "c.1.zoom",
                                       "c.1.zoom.limit.min",
                                       "c.1.zoom.limit.max",
                                       "c.1.zoom.d",
                                       "c.1.is",
                                     };
                // retTypes runs parallel to getKeys: entry i is the type requested for key i. The
                // values come back in the same order, which the indexed loop below relies on.
                System.Type[] retTypes = { typeof(int),         // RetKeys = c.1.pan 
                                             typeof(int),       // RetKeys = c.1.pan.limit.min 
                                             typeof(int),       // RetKeys = c.1.pan.limit.max 
                                             typeof(int),       // RetKeys = c.1.tilt.limit.min 
                                             typeof(int),       // RetKeys = c.1.tilt.limit.max 
                                             typeof(int),       // RetKeys = c.1.tilt
                                             typeof(int),       // RetKeys = c.1.zoom                                            
                                             typeof(int),       // RetKeys = c.1.zoom.limit.min
                                             typeof(int),       // RetKeys = c.1.zoom.limit.max
                                             typeof(int),       // RetKeys = c.1.zoom.d
                                             typeof(string),       // RetKeys = c.1.is
                                         };

                // Stays empty unless the reply carries c.1.is. While it stays empty, currentISMode
                // keeps its previous value.
                string isModeValue = string.Empty;

                CameraInformation.CameraOperator[] operators;
                // カメラから制御系情報を取得
                object[] responseTypeValues = cameraInfo.GetLastCameraInformationArray(getKeys, retTypes, out operators);

                // Keys with no value come back as null and are skipped, so the matching fields
                // keep what they held before, which is int.MinValue until they are first set.
                for (int i = 0; i < responseTypeValues.Length; i++)
                {
                    if (responseTypeValues[i] != null)
                    {
                        switch (getKeys[i])
                        {
                            #region 情報の割り当て
                            case "c.1.pan"://現在のパン値
                                this.currentPan = RoundPTValue.RoundPan((int)responseTypeValues[i]);
                                break;
                            case "c.1.pan.limit.min":  // パン値下限値
                                this.currentPanLimitMin = (int)responseTypeValues[i];
                                movableArea.PanMin = (int)responseTypeValues[i];
                                break;
                            case "c.1.pan.limit.max":  // パン値上限値
                                this.currentPanLimitMax = (int)responseTypeValues[i];
                                movableArea.PanMax = (int)responseTypeValues[i];
                                break;
                            case "c.1.tilt"://現在のチルト値
                                // Because the tilt limits come before c.1.tilt in getKeys, they
                                // have already been assigned from this same reply when RoundTilt
                                // runs, provided the camera returned them. The flag passed says
                                // whether the lower limit is nearer to zero than the upper limit.
                                this.currentTilt = RoundPTValue.RoundTilt((int)responseTypeValues[i], (Math.Abs(currentTiltLimitMin) < Math.Abs(currentTiltLimitMax)));
                                break;
                            case "c.1.tilt.limit.min":  // チルト値下限
                                this.currentTiltLimitMin = (int)responseTypeValues[i];
                                movableArea.TiltMin = (int)responseTypeValues[i];
                                break;
                            case "c.1.tilt.limit.max":  // チルト値上限値
                                this.currentTiltLimitMax = (int)responseTypeValues[i];
                                movableArea.TiltMax = (int)responseTypeValues[i];
                                break;
                            case "c.1.zoom":  // 現在のズーム値
                                this.currentZoom = (int)responseTypeValues[i];
                                break;
                            case "c.1.zoom.limit.max":  // ズーム値上限値
                                this.currentZoomLimitMax = (int)responseTypeValues[i];
                                movableArea.ZoomMax = (int)responseTypeValues[i];
                                break;
                            case "c.1.is":  // 防振機能の状態
                                isModeValue = string.Copy((string)responseTypeValues[i]);
                                break;
                            case "c.1.zoom.limit.min":  // ズーム値下限値
                                this.currentZoomLimitMin = (int)responseTypeValues[i];
                                movableArea.ZoomMin = (int)responseTypeValues[i];
                                break;
                            #endregion
                        }
                    }
                }

                // Only "on1" and "on2" select a stabilizer mode, and any other non-empty reply
                // sets Off. The mode is later passed to MaskParamConverter.SetIS in
                // GetMaskInfosFromCameraReply.
                if (!string.IsNullOrEmpty(isModeValue))
                {
                    switch (isModeValue)
                    {
                        case "on1":
                            this.currentISMode = (int)MaskInfo.ISMode.On1;
                            break;
                        case "on2":
                            this.currentISMode = (int)MaskInfo.ISMode.On2;
                            break;
                        default:
                            this.currentISMode = (int)MaskInfo.ISMode.Off;
                            break;
                    }
                }

                // The base class is called only for pan/tilt cameras, after the current values
                // above have been stored.
                base.CameraInformationCompleted(cameraInfo);

                #endregion
            }
            else
            {
                // パン・チルト制御ができないカメラは以下として扱う

                if (this.isFirstCameraInfoLoading) // 通常、動作初期の描画処理
                {
                    // Cameras without pan/tilt are treated as fixed at pan 0, tilt 0 and
                    // MaskInfo.ZOOM_POSOTION_VALUE, with every limit equal to those values.
                    this.currentPan = 0;
                    this.currentPanLimitMax = 0;
                    this.currentPanLimitMin = 0;
                    this.currentTilt = 0;
                    this.currentTiltLimitMax = 0;
                    this.currentTiltLimitMin = 0;
                    this.currentZoom = MaskInfo.ZOOM_POSOTION_VALUE;
                    this.currentZoomLimitMax = MaskInfo.ZOOM_POSOTION_VALUE;
                    this.currentZoomLimitMin = MaskInfo.ZOOM_POSOTION_VALUE;

                    MovableAreaInfo movableAreaPlus = new MovableAreaInfo();
                    movableAreaPlus.PanMax = 0;
                    movableAreaPlus.PanMin = 0;
                    movableAreaPlus.TiltMax = 0;
                    movableAreaPlus.TiltMin = 0;
                    movableAreaPlus.ZoomMax = MaskInfo.ZOOM_POSOTION_VALUE;
                    movableAreaPlus.ZoomMin = MaskInfo.ZOOM_POSOTION_VALUE;
                    if (!movableAreaPlus.IsEmpty && MovableAreaInfoUpdated != null) // movableAreaInfoの値が変更されたら矩形をリドローする
                    {
                        // Dispatcher.Invoke runs the handlers on the UI thread and waits for them.
                        // Among them, UpdateVisibleArea and UpdateAllMaskRectangle redraw the
                        // border and the masks.
                        Dispatcher.Invoke(new UpdateMovableAreaInfoCompleted(MovableAreaInfoUpdated), movableAreaPlus);
                    }

                    if (PanoramaInfoUpdated != null)
                    {
                        // For this camera type, an empty rect and an empty size are passed as the
                        // panorama geometry.
                        Dispatcher.Invoke(new UpdatePanoramaInfoCompleted(PanoramaInfoUpdated), Rect.Empty, Size.Empty);
                    }
                    // The flag is cleared only here, so later camera replies for such a camera
                    // change nothing.
                    this.isFirstCameraInfoLoading = false;
                }
            }
        }

        /// <summary>
        /// AdminGetメソッドオーバーライド
        /// </summary>
        /// <param name="code">AdminGet結果</param>
        /// <param name="items">操作項目一覧</param>
        /// <param name="values">操作項目のレスポンスヘッダ値</param>
        public override void AdminGetCompleted(AdminSetManager.Code code, string[] items, string[] values)
        {
            // The base handler always runs, even when the code is not OK. Only an OK reply is
            // parsed into masks.
            base.AdminGetCompleted(code, items, values);
	
            if (code != AdminSetManager.Code.OK)
            {
                return;
            }
                
            // 文字列値を解析しMaskInfoへ反映
            this.GetMaskInfosFromCameraReply(items, values);
        }

        /// <summary>
        /// Get文字列をMaskInfoへ反映
        /// </summary>
        /// <param name="items">カメラから取得した施設管理者ツールに関する8項目</param>
        /// <param name="values">項目に対するValue群</param>
        private void GetMaskInfosFromCameraReply(string[] items, string[] values)
        {
            // Fresh objects with no flags are made for all eight masks, so masks missing from the
            // reply still get an event in the dispatch loop below.
            MaskInfo[] maskInfo = new MaskInfo[MASK_COUNT];
            MaskInfo.ItemFlag[] getItem = new MaskInfo.ItemFlag[MASK_COUNT];

            for (int i = 0; i < MASK_COUNT; i++)
            {
                maskInfo[i] = new MaskInfo();
                getItem[i] = MaskInfo.ItemFlag.None;
            }
            // Set when an item starting with "ma01" carries a value. That single value becomes the
            // color type of every mask.
            bool isMaskApplyMode = false;
            MaskInfo.ColorType gottenMaskColorType = MaskInfo.ColorType.Black;
            for (int itemIndex = 0; itemIndex < items.Length; itemIndex++)
            {
                // Items whose value is null are skipped, leaving those fields and flags untouched.
                if (values[itemIndex] != null)
                {
                    // Only the first four characters of an item name decide what it means.
                    if (items[itemIndex].Substring(0, 4) == "ma01")
                    {// マスクの色の設定値をMaskInfoに書き込む
                        isMaskApplyMode = true;
                        gottenMaskColorType = (MaskInfo.ColorType)int.Parse(values[itemIndex]);
                    }
                    else
                    {
                        // Every other item holds one comma-separated entry per mask, and the entry
                        // at position i belongs to mask i.
                        string[] eachValues = values[itemIndex].Split(',');
                        for (int eachIndex = 0; eachIndex < eachValues.Length; eachIndex++)
                        {
                            if (eachValues[eachIndex] != null)
                            {
                                switch (items[itemIndex].Substring(0, 4))
                                {
                                    case "ma10":// マスクの適用・非適用状態
                                        // "1" means applied. Any other text, including an empty
                                        // entry, means not applied.
                                        maskInfo[eachIndex].IsApply = eachValues[eachIndex] == "1" ? true : false;
                                        getItem[eachIndex] |= MaskInfo.ItemFlag.IsApply;
                                        break;
                                    case "ma12":// マスク矩形のX方向の位置
                                        // Each geometry entry is kept twice: the parsed double
                                        // goes into the Deg field, and the value times 100,
                                        // rounded, goes into the int field. For example, "12.34"
                                        // gives DegLeft 12.34 and Left 1234. An empty entry stores
                                        // int.MinValue and double.MinValue.
                                        maskInfo[eachIndex].Left = string.IsNullOrEmpty(eachValues[eachIndex]) ? int.MinValue : (int)Math.Round(DoubleForVBAdminTools.Parse(eachValues[eachIndex]) * 100);
                                        maskInfo[eachIndex].DegLeft = string.IsNullOrEmpty(eachValues[eachIndex]) ? double.MinValue : DoubleForVBAdminTools.Parse(eachValues[eachIndex]);
                                        getItem[eachIndex] |= MaskInfo.ItemFlag.Left;
                                        break;
                                    case "ma13":// マスク矩形のY方向の位置
                                        maskInfo[eachIndex].Top = string.IsNullOrEmpty(eachValues[eachIndex]) ? int.MinValue : (int)Math.Round(DoubleForVBAdminTools.Parse(eachValues[eachIndex]) * 100);
                                        maskInfo[eachIndex].DegTop = string.IsNullOrEmpty(eachValues[eachIndex]) ? double.MinValue : DoubleForVBAdminTools.Parse(eachValues[eachIndex]);
                                        getItem[eachIndex] |= MaskInfo.ItemFlag.Top;
                                        break;
                                    case "ma14":// マスク矩形の横幅
                                        maskInfo[eachIndex].Width = string.IsNullOrEmpty(eachValues[eachIndex]) ? int.MinValue : (int)Math.Round(DoubleForVBAdminTools.Parse(eachValues[eachIndex]) * 100);
                                        maskInfo[eachIndex].DegWidth = string.IsNullOrEmpty(eachValues[eachIndex]) ? double.MinValue : DoubleForVBAdminTools.Parse(eachValues[eachIndex]);
                                        getItem[eachIndex] |= MaskInfo.ItemFlag.Width;
                                        break;
                                    case "ma15":// マスク矩形の縦幅
                                        maskInfo[eachIndex].Height = string.IsNullOrEmpty(eachValues[eachIndex]) ? int.MinValue : (int)Math.Round(DoubleForVBAdminTools.Parse(eachValues[eachIndex]) * 100);
                                        maskInfo[eachIndex].DegHeight = string.IsNullOrEmpty(eachValues[eachIndex]) ? double.MinValue : DoubleForVBAdminTools.Parse(eachValues[eachIndex]);
                                        getItem[eachIndex] |= MaskInfo.ItemFlag.Height;
                                        break;
                                    case "ma17":// マスクを表示する時のカメラのパン値
                                        // Pan, tilt and zoom keep only the scaled int form. An
                                        // empty entry leaves int.MinValue.
                                        maskInfo[eachIndex].Pan = string.IsNullOrEmpty(eachValues[eachIndex]) ? int.MinValue : (int)Math.Round(DoubleForVBAdminTools.Parse(eachValues[eachIndex]) * 100);
                                        getItem[eachIndex] |= MaskInfo.ItemFlag.Pan;
                                        break;
                                    case "ma18":// マスクを表示する時のカメラのチルト値
                                        maskInfo[eachIndex].Tilt = string.IsNullOrEmpty(eachValues[eachIndex]) ? int.MinValue : (int)Math.Round(DoubleForVBAdminTools.Parse(eachValues[eachIndex]) * 100);
                                        getItem[eachIndex] |= MaskInfo.ItemFlag.Tilt;
                                        break;
                                    case "ma19":// マスクを表示する時のカメラのズーム値
                                        maskInfo[eachIndex].Zoom = string.IsNullOrEmpty(eachValues[eachIndex]) ? int.MinValue : (int)Math.Round(DoubleForVBAdminTools.Parse(eachValues[eachIndex]) * 100);
                                        getItem[eachIndex] |= MaskInfo.ItemFlag.Zoom;
                                        break;
                                    default:
                                        // An item with any other prefix ends the method at once,
                                        // so no MaskInfoUpdated event is raised for any mask from
                                        // this reply.
                                        return;
                                }
                            }
                        }
                    }
                }
            }

            for (int mask = 0; mask < maskInfo.Length; mask++)
            {
                // Starts empty. If none of the branches below replaces it, this empty object is
                // sent with whatever flags were collected.
                MaskInfo infoToDispatch = new MaskInfo();

                // マスクの色
                if (isMaskApplyMode)
                {
                    // In color mode, each mask gets an object that carries only the color.
                    // MaskColorType is added to the flags already gathered, and the parsed
                    // geometry is not copied into the object sent.
                    infoToDispatch.MaskColorType = gottenMaskColorType;
                    getItem[mask] |= MaskInfo.ItemFlag.MaskColorType;
                }
                else if (!maskInfo[mask].IsApply && 
                    maskInfo[mask].Left == 0 &&
                    maskInfo[mask].Top == 0 &&
                    maskInfo[mask].Width == 0 &&
                    maskInfo[mask].Height == 0 &&
                    maskInfo[mask].Pan == int.MinValue &&
                    maskInfo[mask].Tilt == int.MinValue &&
                    maskInfo[mask].Zoom == int.MinValue)
                {
                    // A mask that is not applied, has zero geometry and has no pan, tilt or zoom
                    // is sent with ItemFlag.None. SetMaskInfo treats None on an existing mask as a
                    // request to clear its location.
                    getItem[mask] = MaskInfo.ItemFlag.None;
                }
                else if (getItem[mask] != MaskInfo.ItemFlag.None)
                {
                    #region マスク情報をImageに対する相対情報に変換
                    // パン・チルト制御不可のカメラでは、パン・チルトを0、ズームを現在値とする

                    if (!currentControlablePT)
                    {
                        // Cameras without pan/tilt always use pan 0, tilt 0 and the current zoom,
                        // whatever the reply said, and those three items are flagged as set.
                        maskInfo[mask].Pan = 0;
                        maskInfo[mask].Tilt = 0;
                        maskInfo[mask].Zoom = this.currentZoom;
                        getItem[mask] |= MaskInfo.ItemFlag.Pan | MaskInfo.ItemFlag.Tilt | MaskInfo.ItemFlag.Zoom;
                    }

                    MaskParamConverter converter = new MaskParamConverter();
                    // When SetCamParam returns false, the conversion is skipped and infoToDispatch
                    // stays the empty object.
                    if (converter.SetCamParam(maskInfo[mask].Pan, maskInfo[mask].Tilt, maskInfo[mask].Zoom))
                    {
                        // The stabilizer mode is applied before the mask parameters are set and
                        // converted.
                        converter.SetIS(this.currentISMode);
                        // The converter is given the ×100 int values, not the Deg doubles.
                        converter.SetMaskParamDeg(
                            maskInfo[mask].Left, maskInfo[mask].Top,
                            maskInfo[mask].Width, maskInfo[mask].Height);
                        converter.ConvertDegToPixels();

                        // GetRoundMaskSize receives the converter's X, Y, width and height, and
                        // its four results are read back in that same order.
                        int[] maskValue = infoToDispatch.GetRoundMaskSize(new int[]{
                            converter.GetMaskX(),
                            converter.GetMaskY(),
                            converter.GetMaskWidth(),
                            converter.GetMaskHeight()});

                        // The object sent holds pixel values in Left, Top, Width and Height, and
                        // the originally parsed numbers in the Deg fields, plus pan, tilt and
                        // zoom. UpdateFocusCtrlMovableRegion and GetMaskInfoFromFocusCtrl later
                        // treat Left and Top as image pixels.
                        infoToDispatch = new MaskInfo()
                        {
                            MaskColorType = maskInfo[mask].MaskColorType,
                            IsApply = maskInfo[mask].IsApply,
                            Left = maskValue[0],
                            DegLeft = maskInfo[mask].DegLeft,
                            Top = maskValue[1],
                            DegTop = maskInfo[mask].DegTop,
                            Width = maskValue[2],
                            DegWidth = maskInfo[mask].DegWidth,
                            Height = maskValue[3],
                            DegHeight = maskInfo[mask].DegHeight,
                            Pan = maskInfo[mask].Pan,
                            Tilt = maskInfo[mask].Tilt,
                            Zoom = maskInfo[mask].Zoom
                        };
                    }
                    #endregion
                }
                // マスク情報更新メソッドの呼出
                if (this.MaskInfoUpdated != null)
                {
                    // Invoked synchronously on the UI dispatcher once per mask, for all eight
                    // masks in index order, because the handlers change WPF elements.
                    this.Dispatcher.Invoke(this.MaskInfoUpdated, infoToDispatch, mask, getItem[mask]);
                }
            }
        }


        #region パン・チルト制御の操作権を取得できた時の処理
        /// <summary>
        /// パン・チルト制御の操作権を取得できた時の処理
        /// </summary>
        /// <param name="responseValue">操作権要求のレスポンス値</param>
        public void ClaimControlRightCompleted(string responseValue)
        {
            // 操作権を取ることができなかったとき
            if (!responseValue.Contains("enabled") && 
                this.IsGettingControlRightToDrag && 
                this.MaskInfoUpdated != null)
            {
                // バックアップ復帰
                this.Dispatcher.Invoke(this.MaskInfoUpdated, this.BeforeDragMaskInfo, 
                    this.Select, MaskInfo.ItemFlag.AllItems);
            }

            // A reply that does not contain "enabled" while a drag request is pending restores
            // BeforeDragMaskInfo for the selected mask with all items. The pending flag is cleared
            // in every case, so a second reply cannot roll back again.
            this.IsGettingControlRightToDrag = false;
        }


        /// <summary>
        /// パン・チルト制御の操作権を取得できなかったときの処理
        /// </summary>
        /// <param name="exception">取得できなかった原因の例外</param>
        public void ControlRightExcept(Exception exception)
        {
            // An exception during the request is handled like a refusal: a pending drag is rolled
            // back to the values saved at DragEntered.
            if (this.IsGettingControlRightToDrag && 
                this.MaskInfoUpdated != null)
            {
                // バックアップ復帰
                this.Dispatcher.Invoke(
                    this.MaskInfoUpdated, 
                    this.BeforeDragMaskInfo, 
                    this.Select, 
                    MaskInfo.ItemFlag.AllItems);
            }
            // Cleared whether or not a rollback happened.
            this.IsGettingControlRightToDrag = false;
        }
        #endregion


        #region Control関連メソッド
        /// <summary>
        /// 可視範囲の範囲を変更するメソッド
        /// </summary>
        /// <param name="info">可視範囲情報</param>
        private void UpdateVisibleArea(object info)
        {
            // Nothing is drawn until the movable area has been filled from the camera. The info
            // argument is never read.
            if (!this.movableAreaInfo.IsFill)
            {
                return;
            }

            // Starts from the area derived from the movable limits and narrows it by the stored
            // visible area wherever that is set, int.MinValue meaning unset.
            VisibleAreaInfo newInfo = this.movableAreaInfo.VisibleArea;

            // カメラの制限範囲内に設定値が収まっているかどうか
            int left = (this.visibleAreaInfo.Left == int.MinValue) ?
                newInfo.Left : Math.Max(this.visibleAreaInfo.Left, newInfo.Left);
            // Left takes the larger value and right the smaller, while top takes the smaller and
            // bottom the larger, so top is the higher number in degrees. A stored top of 500
            // against a derived top of 300 gives 300.
            int top = (this.visibleAreaInfo.Top == int.MinValue) ?
                newInfo.Top : Math.Min(this.visibleAreaInfo.Top, newInfo.Top);
            int right = (this.visibleAreaInfo.Right == int.MinValue) ?
                newInfo.Right : Math.Min(this.visibleAreaInfo.Right, newInfo.Right);
            int bottom = (this.visibleAreaInfo.Bottom == int.MinValue) ?
                newInfo.Bottom : Math.Max(this.visibleAreaInfo.Bottom, newInfo.Bottom);

            // Width and height use absolute differences, so the size does not depend on which edge
            // value is larger.
            System.Windows.Rect visibleRectInCanvas = this.DegreeToCtrl(new Rect(
                left,
                top,
                Math.Abs(left - right),
                Math.Abs(top - bottom)));

            // The border spans the whole clip area plus its own thickness, and each side's
            // thickness reaches from the clip edge to the visible rectangle. The painted band
            // therefore covers everything outside the visible area.
            this.Control_Border_VisibleArea.BorderThickness = new Thickness(
                visibleRectInCanvas.Left + VISIBLE_RECT_THICKNESS,
                visibleRectInCanvas.Top + VISIBLE_RECT_THICKNESS,
                this.clipCtrlRect.Right - visibleRectInCanvas.Right + VISIBLE_RECT_THICKNESS,
                this.clipCtrlRect.Bottom - visibleRectInCanvas.Bottom + VISIBLE_RECT_THICKNESS);
            // The extra twice-thickness lets the band overlap the clip edge on both sides.
            this.Control_Border_VisibleArea.Width = this.clipCtrlRect.Width + (VISIBLE_RECT_THICKNESS * 2);
            this.Control_Border_VisibleArea.Height = this.clipCtrlRect.Height + (VISIBLE_RECT_THICKNESS * 2);

            this.Control_Border_VisibleArea.Visibility = (visibleAreaInfo.IsApply) ? Visibility.Visible : Visibility.Hidden; // Canvasのクリップと二重にかけている
        }

        /// <summary>
        /// パノラマ画像のコントロール上での表示位置・大きさを調整する
        /// </summary>
        /// <param name="panoramaView">パノラマ画像の表示位置と大きさ</param>
        /// <param name="panoramaImage">パノラマ画像の大きさ</param>
        protected override void
        SetImageCtrlMarginAndSize(Rect panoramaView, Size panoramaImage)
        {
            // The given panorama rect and size are ignored; the base always receives empty values
            // from this override.
            base.SetImageCtrlMarginAndSize(Rect.Empty, Size.Empty);
        }

        /// <summary>
        /// カメラをパンチルト制御できるかどうかを設定して、制御できないときはコンポーネントの大きさを調整する
        /// </summary>
        /// <param name="isControlablePT">パン/チルトを制御できるときはtrue</param>
        public void SetControlablePT(bool isControlablePT)
        {
            if (this.ControlablePTStateUpdated != null)
            {
                // Listeners, including SetFocusCtrlMovable, run before currentControlablePT
                // changes, so they learn the new state only from the argument.
                this.ControlablePTStateUpdated(isControlablePT);
            }

            if (!isControlablePT)// パン・チルト制御不可のカメラの時
            {
                #region コンポーネントの表示、大きさ調整

                // Sets a 16:9 shape from the current width; for example, a width of 640 gives a
                // height of 360.
                this.Height = (this.Width / 16) * 9;
                this.UserControl_Initialized(null, null);


                // MovableAreaInfoがイベント登録されていれば、パンチルト値を0にセットしながら矩形を書き換える
                if (this.MovableAreaInfoUpdated != null)
                {
                    // The pan and tilt limits of a clone are set to 0 and passed to
                    // MovableAreaInfoUpdated, whose handlers redraw the visible area and every
                    // mask rectangle.
                    MovableAreaInfo movableArea = (MovableAreaInfo)this.movableAreaInfo.Clone();

                    movableArea.PanMin = movableArea.PanMax = movableArea.TiltMin = movableArea.TiltMax = 0;
                    this.MovableAreaInfoUpdated(movableArea);
                }

                // サイズ調整
                this.SetImageCtrlMarginAndSize(Rect.Empty, Size.Empty);
                #endregion
            }

            // Updated last. CameraInformationCompleted, SetMaskInfo and
            // GetMaskInfosFromCameraReply read it afterwards.
            this.currentControlablePT = isControlablePT;
        }

        #region マスク領域
        /// <summary>
        /// マスク情報修正用メソッド
        /// </summary>
        /// <param name="info">修正するマスク情報</param>
        /// <param name="maskNum">修正するマスクの番号（マイナスを渡すと、0が渡される）</param>
        /// <param name="setItem">修正を適用する項目</param>
        protected void SetMaskInfo(MaskInfo info, int maskNum, MaskInfo.ItemFlag setItem)
        {
            if (maskNum < 0)
            {
                // A negative number is mapped to mask 0, so SetMask with no selection writes into
                // mask 0.
                maskNum = 0;
            }

            if (this.maskInfos.Length < maskNum + 1)
            {
                // Grows the array when maskNum is past its end; for example, maskNum 9 gives
                // length 10. maskControls keeps its eight entries.
                Array.Resize(ref this.maskInfos, maskNum + 1);
            }

            if (info == null)
            {
                // A null info empties the slot. SetMaskToRectangle then returns early for that
                // slot and leaves its rectangle as it was.
                this.maskInfos[maskNum] = null;
                return;
            }

            if (this.maskInfos[maskNum] == null)
            {
                // An empty slot gets a new object before merging, so SetInfo always has a target.
                this.maskInfos[maskNum] = new MaskInfo();
            }


            // 既存のマスクに対してsetItemが空であれば、位置情報を空にする
            if (!this.maskInfos[maskNum].IsEmpty && setItem == MaskInfo.ItemFlag.None)
            {
                // ItemFlag.None on a mask that already has data means "clear". An empty MaskInfo
                // is merged over the location items only, and the other settings are kept.
                info = new MaskInfo();   // 要素を空にする
                setItem = MaskInfo.ItemFlag.LocationItems; // マスクの位置情報の項目のみ更新する
            }
            // SetInfo copies only the flagged items and is also given the current pan/tilt
            // capability.
            this.maskInfos[maskNum].SetInfo(info, setItem, this.currentControlablePT);
        }

        /// <summary>
        /// Degree単位のマスク情報をCtrl座標単位に直して
        /// MaskRectangleを書き換えるメソッド
        /// </summary>
        /// <param name="info">反映するマスク情報</param>
        /// <param name="maskNum">反映するマスクの番号（0～7で指定。不明はマイナスを指定）</param>
        /// <param name="setItem">どの情報を反映するかを指定するフラグ</param>
        private void SetMaskToRectangle(MaskInfo info, int maskNum, MaskInfo.ItemFlag setItem)
        {
            // Does nothing for a negative number, before the movable area is known, or for an
            // empty slot. The info argument is not used; the entry already merged into maskInfos
            // is read instead.
            if (maskNum < 0 || !this.movableAreaInfo.IsFill || this.maskInfos[maskNum] == null)
            {
                return;
            }

            // An empty DegreeMaskRect on the merged entry means the mask has no location.
            System.Windows.Rect rect = this.maskInfos[maskNum].DegreeMaskRect;

            // 矩形の位置情報がない場合かどうか
            if (rect.IsEmpty)
            {
                // A color-only update on a mask without a location is ignored, so SetMaskColor
                // sent to all eight slots does not disturb the selection.
                if (setItem == MaskInfo.ItemFlag.MaskColorType)
                {
                    return;
                }

                // マスクを非表示にする
                this.maskControls[maskNum].Visibility = Visibility.Hidden;
                // The rectangle is hidden and collapsed to zero size, which also frees the slot
                // for AddMaskRectangle.
                this.maskControls[maskNum].Margin = new Thickness(0);
                this.maskControls[maskNum].Width = 0;
                this.maskControls[maskNum].Height = 0;

                // 選択中のマスクが非表示になった場合、次のマスクを自動で選択する処理
                if (this.Select == maskNum)
                {
                    // If the hidden mask was selected, the selection moves on; SelectNextMask sets
                    // -1 when no other mask is available.
                    SelectNextMask();
                    return;
                }

                // When the previous mask still has a location, Select is reassigned to itself.
                // This brings the selected mask back to the top and redraws its focus frame.
                if (maskNum > 0)
                {
                    System.Windows.Rect maskRect = this.maskInfos[maskNum - 1].DegreeMaskRect;
                    if (!maskRect.IsEmpty)
                    {
                        this.Select = this.Select;  // マスク選択情報を生かしたまま、作成時に引いた前のマスクレイヤーと詳細度の引き下げを打ち消す
                    }
                }
                return;
            }

            // 更新項目がなく、マスクが表示中のとき
            if (setItem == MaskInfo.ItemFlag.None && (this.maskControls[maskNum].Visibility == Visibility.Visible))
            {
                {
                    // マスクを非表示にする
                    this.maskControls[maskNum].Visibility = Visibility.Hidden;
                    // A visible mask given no flags is hidden in the same way, even if its entry
                    // still has a location.
                    this.maskControls[maskNum].Margin = new Thickness(0);
                    this.maskControls[maskNum].Width = 0;
                    this.maskControls[maskNum].Height = 0;

                    // 選択中のマスクが非表示になった場合、次のマスクを自動で選択する処理
                    if (this.Select == maskNum)
                    {
                        this.SelectNextMask();
                        return;
                    }

                    if (maskNum > 0)
                    {
                        System.Windows.Rect maskRect = this.maskInfos[maskNum - 1].DegreeMaskRect;
                        if (!maskRect.IsEmpty)
                        {
                            this.Select = this.Select;  // マスク選択情報を生かしたまま、作成時に引いた前のマスクレイヤーと詳細度の引き下げを打ち消す
                        }
                    }
                    return;
                }
            }

            {
                // The current placement is saved so that later code can tell whether the focus
                // frame must move.
                Thickness mar = maskControls[maskNum].Margin;
                System.Windows.Rect beforeApply = new Rect(mar.Left, this.maskControls[maskNum].Margin.Top, this.maskControls[maskNum].Width, this.maskControls[maskNum].Height);
                // Degrees are converted to control coordinates, then the rect is grown to the
                // rectangle's minimum size and pushed inside the clip area, in that order, so a
                // grown mask near an edge is shifted back in.
                System.Windows.Rect rectInCanvas = this.DegreeToCtrl(rect);
                this.ExpandMaskRect(ref rectInCanvas, maskNum);
                this.KeepInClipCtrlRect(ref rectInCanvas);
                // The right and bottom margins are kept; only left and top position the rectangle
                // on the canvas.
                this.maskControls[maskNum].Margin = new Thickness(
                    rectInCanvas.Left,
                    rectInCanvas.Top,
                    this.maskControls[maskNum].Margin.Right,
                    this.maskControls[maskNum].Margin.Bottom);
                this.maskControls[maskNum].Width = rectInCanvas.Width;
                this.maskControls[maskNum].Height = rectInCanvas.Height;

                // The stroke always uses the mask color, and the fill uses the same solid color
                // when the mask is applied.
                Brush drawBrush = new SolidColorBrush(this.maskInfos[maskNum].MaskColor);

                this.maskControls[maskNum].Stroke = drawBrush;
                // マスク非適用のときは斜線で表示する
                if (!this.maskInfos[maskNum].IsApply)
                {
                    // An unapplied mask is filled with a single diagonal line from top-left to
                    // bottom-right of its final size, drawn MASK_RECT_THICKNESS wide in the mask
                    // color.
                    drawBrush = new DrawingBrush(
                        new GeometryDrawing()
                        {
                            Geometry = new LineGeometry(new Point(0, 0), new Point(rectInCanvas.Width, rectInCanvas.Height)),
                            Pen = new Pen(drawBrush, MASK_RECT_THICKNESS)
                        });

                }
                this.maskControls[maskNum].Fill = drawBrush;
                this.maskControls[maskNum].Visibility = Visibility.Visible;
                // The first mask shown while nothing is selected becomes selected. The setter
                // positions the focus frame and raises MaskSelected, so the focus update below is
                // not needed.
                if (this.Select == -1)
                {
                    this.Select = maskNum;
                    return;
                }


                // For the selected mask, only the focus frame moves, and only if the placement
                // changed. MaskSelected is not raised for these moves.
                if (maskNum == this.Select && !beforeApply.Equals(rectInCanvas))
                {
                    this.Control_CommonControl_Focus.RectValue = new System.Windows.Rect(
                    rectInCanvas.Left - FOCUS_RECT_THICKNESS,
                    rectInCanvas.Top - FOCUS_RECT_THICKNESS,
                    rectInCanvas.Width + (FOCUS_RECT_THICKNESS * 2),
                    rectInCanvas.Height + (FOCUS_RECT_THICKNESS * 2));
                }
            }
        }

        /// <summary>
        /// マスク領域を最小サイズで広げる
        ///　拡大前矩形の中心を保つ
        /// </summary>
        /// <param name="rect"></param>
        void ExpandMaskRect(ref System.Windows.Rect rect, int maskNum)
        {
            // 水平
            if (rect.Width < this.maskControls[maskNum].MinWidth)
            {
                // Grows the width to MinWidth around the same center. For example, width 4 with
                // MinWidth 10 gives width 10, with X moved left by 3.
                double diffWidth = this.maskControls[maskNum].MinWidth - rect.Width;
                rect.Width += diffWidth;
                rect.X -= diffWidth / 2;
            }
            // 垂直
            if (rect.Height < this.maskControls[maskNum].MinHeight)
            {
                // The same is done for the height against MinHeight, moving Y up by half the
                // difference.
                double diffHeight = this.maskControls[maskNum].MinHeight - rect.Height;
                rect.Height += diffHeight;
                rect.Y -= diffHeight / 2;
            }
        }

        /// <summary>
        /// 矩形を可視範囲内に調整する。
        /// 中心は最大で可視領域内の矩形中心になるが、基本は元矩形の座標を維持する。
        /// </summary>
        /// <param name="rect"></param>
        void KeepInClipCtrlRect(ref System.Windows.Rect rect)
        {
            // 左上を可視領域内に調整
            double newLeft = Math.Max(rect.Left, this.clipCtrlRect.Left);
            // A rect that crosses the left or top edge is moved to start at that edge. For
            // example, left -5 with width 20 becomes left 0 with width 20, because its right edge
            // is still inside the clip.
            double newTop = Math.Max(rect.Top, this.clipCtrlRect.Top);
            // 右下を可視領域内に調整（可視領域を飛び出ていれば左上を移動させて、幅を可視領域サイズに戻す処理）
            double newRight = Math.Min(rect.Right, this.clipCtrlRect.Right);
            double newBottom = Math.Min(rect.Bottom, this.clipCtrlRect.Bottom);

            // The size is capped at the clip size, then a rect that crossed the right or bottom
            // edge is moved back. With clip (0,0,100,100) and rect (90,10,20,20), newRight is 100
            // and newLeft becomes 80, so the result is (80,10,20,20).
            double newWidth = Math.Min(rect.Width, this.clipCtrlRect.Width);
            double newHeight = Math.Min(rect.Height, this.clipCtrlRect.Height);

            if (newRight != rect.Right)
            {
                newLeft = newRight - newWidth;
            }
            if (newBottom != rect.Bottom)
            {
                newTop = newBottom - newHeight;
            }

            // 表示位置が変わった場合は引数を書き換える
            if (newLeft != rect.Left || newTop != rect.Top || newWidth != rect.Width || newHeight != rect.Height)
            {
                // The ref argument is replaced only when something changed.
                rect = new System.Windows.Rect(
                    newLeft,
                    newTop,
                    newWidth,
                    newHeight);
            }
        }

        /// <summary>
        /// すべてのマスクレイアウトを更新する
        /// </summary>
        /// <param name="info"></param>
        private void UpdateAllMaskRectangle(object info)
        {
            for (int maskNum = 0; maskNum < MASK_COUNT; maskNum++)
            {
                // Re-places all eight rectangles with AllItems, using each stored entry; the event
                // argument is ignored. Null entries are skipped inside SetMaskToRectangle.
                this.SetMaskToRectangle(this.maskInfos[maskNum], maskNum, MaskInfo.ItemFlag.AllItems);
            }
        }
        #endregion

        /// <summary>
        /// 選択可能な次のマスクを選ぶ
        /// </summary>
        public void SelectNextMask()
        {
            if (this.Select < 0)
            {
                // With no selection there is nothing to advance from.
                return;
            }

            // 現在の位置から
            for (int num = this.Select + 1; num < this.maskInfos.Length; num++)
            {
                // Searches forward from the next index to the end of maskInfos, then wraps to the
                // start. For example, Select 5 with masks 6 and 7 empty and mask 2 filled selects
                // 2.
                if (this.maskInfos[num] != null &&
                    !this.maskInfos[num].IsEmpty)
                {
                    this.Select = num;
                    return;
                }
            }

            // 一周する
            for (int num = 0; num < this.Select; num++)
            {
                // The wrap-around pass stops before the current index. If it also finds nothing,
                // the current mask stays selected only while it still has data; otherwise Select
                // becomes -1.
                if (this.maskInfos[num] != null &&
                    !this.maskInfos[num].IsEmpty)
                {
                    this.Select = num;
                    return;
                }
            }

            // 他に選択可能なマスクがなければ、現在のマスクも空の場合は非選択状態にする
            this.Select =
                (this.maskInfos[this.Select] == null ||
                this.maskInfos[this.Select].IsEmpty) ?
                    -1 : this.Select;
        }

        /// <summary>
        /// MaskInfoクラス情報からマスク領域を追加表示するメソッド
        /// </summary>
        /// <param name="maskInfo">追加するマスク情報</param>
        public void AddMaskRectangle(MaskInfo maskInfo)
        {
            for (int i = 0; i < this.maskControls.Length; i++)
            {
                // Uses the first rectangle that is not visible as the new mask's slot. If all
                // eight are shown, or MaskInfoUpdated has no subscriber, nothing is added.
                if (this.maskControls[i].Visibility != Visibility.Visible && this.MaskInfoUpdated != null)
                {
                    // A clone of the caller's object is sent to the free slot.
                    this.MaskInfoUpdated((MaskInfo)maskInfo.Clone(), i, (MaskInfo.ItemFlag)(-2));
                    // The new slot is then selected, which puts the focus frame on it and raises
                    // MaskSelected.
                    this.Select = i;
                    return;
                }
            }
        }

        /// <summary>
        /// 親からマスク情報を更新するメソッド
        /// </summary>
        /// <param name="info">新しいマスク情報</param>
        public void SetMask(MaskInfo info)
        {
            if (this.MaskInfoUpdated != null)
            {
                // Writes into the selected slot through MaskInfoUpdated. With no selection,
                // SetMaskInfo stores the data into mask 0, but SetMaskToRectangle returns early
                // for -1, so nothing is drawn.
                this.MaskInfoUpdated(info, this.Select, MaskInfo.ItemFlag.AllItems);
            }
        }
        /// <summary>
        /// 親からマスク情報を更新するメソッド
        /// </summary>
        /// <param name="info">新しいマスク情報</param>
        /// <param name="maskNum">修正するマスクの番号（0～7で指定）</param>
        /// <param name="setItem">修正を適用する項目</param>
        public void SetMask(MaskInfo info, int maskNum, MaskInfo.ItemFlag setItem)
        {
            if (this.MaskInfoUpdated != null)
            {
                // Forwards the arguments unchanged; the same two handlers merge the data and
                // redraw.
                this.MaskInfoUpdated(info, maskNum, setItem);
            }
        }

        /// <summary>
        /// マスク枠表示状態を更新するメソッド
        /// </summary>
        /// <param name="isApply">新しい枠表示状態</param>
        public void SetMaskApply(bool isApply)
        {
            MaskInfo info = new MaskInfo()
            {
                IsApply = isApply
            };

            if (this.MaskInfoUpdated != null)
            {
                // Only IsApply is flagged, so the selected mask keeps everything else and is
                // redrawn filled or hatched.
                this.MaskInfoUpdated(info, this.Select, MaskInfo.ItemFlag.IsApply);
            }
        }

        /// <summary>
        /// マスクの色を変えるメソッド
        /// </summary>
        /// <param name="colorType">格納するマスクカラー</param>
        public void SetMaskColor(MaskInfo.ColorType colorType)
        {
            MaskInfo info = new MaskInfo()
            {
                MaskColorType = colorType
            };

            // The same object goes to every slot, flagged for color only. SetMaskToRectangle
            // ignores it for slots without a location.
            for (int n = 0; n < maskControls.Length; n++)
            {
                if (this.MaskInfoUpdated != null)
                {
                    this.MaskInfoUpdated(info, n, MaskInfo.ItemFlag.MaskColorType);
                }
            }
        }

        /// <summary>
        /// マスクの四角でマウスボタンアップした時のメソッド
        /// </summary>
        private void MaskRectangle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((Rectangle)sender).MouseLeftButtonUp -= this.MaskRectangle_MouseLeftButtonUp;
            ((Rectangle)sender).ReleaseMouseCapture();
            int maskNum = -1;
            // The Up handler is attached on each press and detached above, so each press gives one
            // call here. The mask index is found by matching the sender against maskControls.
            for (int i = 0; i < this.maskControls.Length; i++)
            {
                if (sender == this.maskControls[i])
                {
                    maskNum = i;
                    break;
                }
            }

            // Clicking the mask that is already selected does nothing further.
            if (maskNum != -1 && maskNum != this.Select)
            {
                #region マスク選択変更させるユーザー操作開始の通知
                // キャンセルされた場合は選択を変更しない
                try
                {
                    if (this.StartMaskSelectionByUser != null)
                    {
                        // A handler may throw UserCancelException to stop the change, in which
                        // case the selection stays as it was.
                        this.StartMaskSelectionByUser();
                    }
                }
                catch (UserCancelException)
                {
                    return;
                }
                #endregion
                // The new selection goes through the setter, which raises MaskSelected before
                // MaskSelectionCompletedByUser is raised.
                Select = maskNum;
                if (this.MaskSelectionCompletedByUser != null)
                {
                    this.MaskSelectionCompletedByUser();
                }
            }
        }

        /// <summary>
        /// マスクの四角内でマウスボタンプレス、四角外でボタンアップを拾うためのマウスキャプチャー
        /// </summary>
        private void MaskRectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((Rectangle)sender).CaptureMouse();
            ((Rectangle)sender).MouseLeftButtonUp += this.MaskRectangle_MouseLeftButtonUp;
        }
        #endregion

        #region パン・チルト制御コントロール
        /// <summary>
        /// Focusコントロールの移動可否メソッド
        /// </summary>
        /// <param name="isMovable">移動可否の値</param>
        private void SetFocusCtrlMovable(bool isMovable)
        {
            // Handlers are detached or attached only when IsMovable really changes, so repeated
            // calls with the same value never attach a handler twice.
            if (this.Control_CommonControl_Focus.IsMovable && !isMovable)
            {
                this.Control_CommonControl_Focus.DragMoveCompleted -=
                    this.Control_CommonControl_Focus_DragMoved;
                this.Control_CommonControl_Focus.DragEnterCompleted -=
                    this.Control_CommonControl_Focus_DragEntered;    // ドラッグ開始時のイベントメソッドの解除
                this.Control_CommonControl_Focus.DragLeaveCompleted -=
                    this.Control_CommonControl_Focus_DragLeft;   // ドラッグ終了時のイベントメソッドの解除
            }

            // パン・チルト制御が可能ならば、ドラッグイベントの追加
            if (!this.Control_CommonControl_Focus.IsMovable && isMovable)
            {
                this.Control_CommonControl_Focus.DragMoveCompleted +=
                   this.Control_CommonControl_Focus_DragMoved;
                this.Control_CommonControl_Focus.DragEnterCompleted +=
                    this.Control_CommonControl_Focus_DragEntered;    // ドラッグ開始時のイベントメソッドの追加
                this.Control_CommonControl_Focus.DragLeaveCompleted +=
                    this.Control_CommonControl_Focus_DragLeft;    // ドラッグ終了時のイベントメソッドの追加
            }

            // Set last, because the comparisons above must see the old value.
            this.Control_CommonControl_Focus.IsMovable = isMovable;
        }

        /// <summary>
        /// Focusコントロールの移動可能領域を決めるメソッド
        /// </summary>
        private void UpdateFocusCtrlMovableRegion()
        {
            if (!this.movableAreaInfo.IsFill || !this.IsDragging || this.Select == -1)
            {
                // Outside a drag, before the movable area is known, or with no selection, the
                // region is the whole clip area grown by one pixel on each side.
                this.Control_CommonControl_Focus.MovableRegion = new Rect(
                    -1,
                    -1,
                    clipCtrlRect.Width + 2,
                    clipCtrlRect.Height + 2);
                return;
            }

            Rect cameraAngleRect = this.maskInfos[Select].CameraAngleRect;
            Size baseImageSize = this.maskInfos[Select].BaseImageSize;
            // Gives angle units per image pixel. For example, a camera angle 6000 wide over a
            // 1000-pixel base image gives 6.
            double imagePixelWidthToCameraAngle = cameraAngleRect.Width / baseImageSize.Width;
            double imagePixelHeightToCameraAngle = cameraAngleRect.Height / baseImageSize.Height;

            // Left and Top are image pixels here, so they are scaled into angle units. For
            // example, an offset of 100 px × 6 gives 600 from the left of the view.
            double maskLeft =
                this.maskInfos[Select].Left * imagePixelWidthToCameraAngle;
            double maskTop =
               this.maskInfos[Select].Top * imagePixelHeightToCameraAngle;
            double maskRight =
                maskLeft + this.maskInfos[Select].Width * imagePixelWidthToCameraAngle;
            double maskBottom =
                maskTop + this.maskInfos[Select].Height * imagePixelHeightToCameraAngle;

            // The view is centered on pan, so its left edge is pan minus half the angle width. The
            // region's left is where the mask's left edge lies at PanMin, and its right is where
            // the mask's right edge lies at PanMax. With PanMin -10000, width 6000 and offset 600,
            // the left is -12400.
            double degreeMaskX =
                this.movableAreaInfo.PanMin - cameraAngleRect.Width / 2 + maskLeft;
            double degreeMaskXMax =
                this.movableAreaInfo.PanMax - cameraAngleRect.Width / 2 + maskRight;
            // The tilt edges are mirrored: the top adds half the height and subtracts the top
            // offset at TiltMax, the bottom does the same at TiltMin, and the height is top minus
            // bottom.
            double degreeMaskY =
                this.movableAreaInfo.TiltMax + cameraAngleRect.Height / 2 - maskTop;
            double degreeMaskYMax =
                this.movableAreaInfo.TiltMin + cameraAngleRect.Height / 2 - maskBottom;

            Rect regionRect = new Rect(
                degreeMaskX,
                degreeMaskY,
                degreeMaskXMax - degreeMaskX,
                degreeMaskY - degreeMaskYMax);

            Rect regionRectInOuterCtrl = this.DegreeToCtrl(regionRect);

            // The region is widened by the amount the drawn rectangle was grown beyond its true
            // size, so a mask enlarged by ExpandMaskRect can still reach the limits.
            Size expandSize = GetExpandSize(this.Select);
            regionRectInOuterCtrl.Inflate(expandSize.Width, expandSize.Height);

            // コントロールの範囲内に収める
            double newLeft =
                Math.Max(regionRectInOuterCtrl.Left, 0);
            double newTop =
                Math.Max(regionRectInOuterCtrl.Top, 0);
            double newRight =
                Math.Min(regionRectInOuterCtrl.Right, clipCtrlRect.Width);
            double newBottom =
                Math.Min(regionRectInOuterCtrl.Bottom, clipCtrlRect.Height);

            // The region is clamped to the clip size starting at 0, then grown by 1 pixel on each
            // side, like the idle region.
            regionRectInOuterCtrl =
                new Rect(newLeft, newTop, newRight - newLeft, newBottom - newTop);

            this.Control_CommonControl_Focus.MovableRegion = System.Windows.Rect.Inflate(regionRectInOuterCtrl, 1, 1);

        }

        /// <summary>
        /// Focusコントロールの矩形を、マスクの外側まで広げる拡張サイズを返すメソッド
        /// </summary>
        /// <param name="maskNum">マスクの番号</param>
        /// <returns>ピクセル</returns>
        private Size GetExpandSize(int maskNum)
        {
            Rect maskInfoRectInOuterCtrl = this.DegreeToCtrl(maskInfos[maskNum].DegreeMaskRect);
            // Half the difference between the drawn rectangle and the converted degree rectangle
            // on each axis. It is zero when no minimum-size growth happened, 3 when a 4-wide mask
            // was drawn 10 wide, and negative when KeepInClipCtrlRect shrank the rectangle.
            double xExpand = (maskControls[maskNum].Width - maskInfoRectInOuterCtrl.Width) / 2;
            double yExpand = (maskControls[maskNum].Height - maskInfoRectInOuterCtrl.Height) / 2;

            return new Size(xExpand, yExpand);
        }

        /// <summary>
        /// FocusコントロールからマスクのMaskInfo情報を返すメソッド
        /// </summary>
        /// <returns></returns>
        private MaskInfo GetMaskInfoFromFocusCtrl()
        {
            // Returns null when there is no selection or the focus rect is empty.
            if (this.Select == -1 || this.Control_CommonControl_Focus.RectValue.IsEmpty)
            {
                return null;
            }

            // Shrinking by 1 removes the focus border added in the Select setter, and shrinking by
            // the expand size removes the minimum-size growth, leaving the mask's own rectangle.
            Rect rectOutsideCtrl =
                System.Windows.Rect.Inflate(this.Control_CommonControl_Focus.RectValue, -1, -1);
            Size size = GetExpandSize(Select);
            rectOutsideCtrl.Inflate(-size.Width, -size.Height);
            Rect rectInDegree = this.CtrlToDegree(rectOutsideCtrl);

            Rect cameraAngleRect = this.maskInfos[Select].CameraAngleRect;
            Size baseImageSize = this.maskInfos[Select].BaseImageSize;
            double imagePixelWidthToCameraAngle = cameraAngleRect.Width / baseImageSize.Width;
            double imagePixelHeightToCameraAngle = cameraAngleRect.Height / baseImageSize.Height;

            double maskLeftToCameraAngle =
                this.maskInfos[Select].Left * imagePixelWidthToCameraAngle;
            double maskTopToCameraAngle =
                this.maskInfos[Select].Top * imagePixelHeightToCameraAngle;

            // A clone of the selected entry keeps all its other fields; only Pan and Tilt are
            // replaced.
            MaskInfo draggedInfo = (MaskInfo)this.maskInfos[this.Select].Clone();

            // Inverts the placement used in UpdateFocusCtrlMovableRegion: pan is the mask's left
            // edge minus its offset in the view plus half the view width. For example, left
            // -12400, offset 600 and width 6000 give pan -10000. Tilt mirrors this with the signs
            // reversed.
            draggedInfo.Pan = (int)Math.Round(rectInDegree.Left - maskLeftToCameraAngle + cameraAngleRect.Width / 2);
            draggedInfo.Tilt = (int)Math.Round(rectInDegree.Top + maskTopToCameraAngle - cameraAngleRect.Height / 2);

            return draggedInfo;
        }

        /// <summary>
        /// パン・チルト位置を示す赤枠長方形の再描画メソッド
        /// </summary>
        /// <param name="info">パン・チルト情報</param>
        private void DrawPanTiltRectangle(MaskInfo info)
        {
            // The frame is hidden when no zoom limit is known yet, or when called with null at the
            // end of a drag.
            if (this.movableAreaInfo.ZoomMax == int.MinValue || info == null)
            {
                this.Control_Rectangle_PanTilt.Visibility = Visibility.Hidden;
                return;
            }

            // Uses integer arithmetic: the half width is (ZoomMax+1)/2 and the half height is
            // ZoomMax×9/32 rounded up. With ZoomMax 6000 these are 3000 and 1688, so the frame is
            // 6000 by 3376, centered on pan, with its top at tilt plus the half height.
            Rect drawRect = this.DegreeToCtrl(
                new Rect(
                info.Pan - ((this.movableAreaInfo.ZoomMax + 1) / 2),
                info.Tilt + ((this.movableAreaInfo.ZoomMax * 9 + 32 - 1) / 32),
                ((this.movableAreaInfo.ZoomMax + 1) / 2) * 2,
                ((this.movableAreaInfo.ZoomMax * 9 + 32 - 1) / 32) * 2));
            this.Control_Rectangle_PanTilt.Margin = new Thickness(
                drawRect.Left, drawRect.Top, 0d, 0d);

            // The size is set only when the frame becomes visible; while it stays visible, later
            // calls only move it.
            if (Control_Rectangle_PanTilt.Visibility != Visibility.Visible)
            {
                this.Control_Rectangle_PanTilt.Width = drawRect.Width;
                this.Control_Rectangle_PanTilt.Height = drawRect.Height;
                this.Control_Rectangle_PanTilt.Visibility = Visibility.Visible;
            }
        }
        #endregion
    }
}
