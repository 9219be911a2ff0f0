/*
 * Holds one privacy mask's settings: colour, apply flag, a pixel rectangle on a base image, a
 * pan/tilt/zoom home position and a rectangle in degree units. The markers int.MinValue and NaN
 * mean "unset", and IsEmpty, CameraAngleRect and DegreeMaskRect check them before using any value.
 * CameraAngleRect builds a view rectangle from pan, tilt and zoom, and DegreeMaskRect scales the
 * pixel rectangle into it using the base image size. SetInfo and Equals take an ItemFlag bit set
 * that chooses which fields to copy or compare. Static helpers convert between the colour and size
 * enums and WPF values, and GetRoundMaskSize clamps a raw rectangle to the 960x540 bounds.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Selnevel.AdminTool.Mask
{
	/// <summary>
	/// プライバシーマスク設定値を格納するクラス
	/// </summary>
	public class MaskInfo : ICloneable, IEquatable<MaskInfo>
	{
		/// <summary>
		/// 値を初期化する際に指定する値
		/// </summary>
		public static MaskInfo Empty
		{
			// A new instance is built on every read, so every coordinate is int.MinValue and every
			// degree value is NaN, and callers can change it without affecting each other.
			get { return new MaskInfo(); }
		}
		/// <summary>
		/// 設定可能な範囲の最大値を示す項番
		/// </summary>
		private static readonly int MAX_LEFT_WIDTH_VALUE = 960;
		/// <summary>
		/// GetRoundMaskSize is the only code that uses these two limits, as its clamp bounds; they
		/// match the 960x540 size of HD540.
		/// </summary>
		private static readonly int MAX_TOP_HEIGHT_VALUE = 540;
		/// <summary>
		/// パン・チルト・ズームの値を設定可能かどうかのしきい値
		/// </summary>
		public static readonly int ZOOM_POSOTION_VALUE = 10000;

		/// <summary>
		/// 色を指定するフラグ
		/// </summary>
		public ColorType MaskColorType;
		/// <summary>
		/// マスクを適用するかどうか
		/// </summary>
		public bool IsApply;
		/// <summary>
		/// マスクの色
		/// </summary>
		public Color MaskColor
		{
			// The getter maps the enum to RGB. The setter maps back, and any colour that is not in
			// the table becomes Black, so an arbitrary Color is not kept.
			get { return ConvertColorTypeToColor(MaskColorType); }
			set { MaskColorType = ConvertColorToColorType(value); }
		}
		/// <summary>
		/// Left座標、Top座標のペア(Point構造体)
		/// </summary>
		public Point MaskLocation
		{
			// The setter rounds with Math.Round's default banker's rounding, so 10.5 becomes 10
			// and 11.5 becomes 12.
			get { return new Point(this.Left, this.Top); }
			set { this.Left = (int)Math.Round(value.X);
				  this.Top  = (int)Math.Round(value.Y); }
		}
		/// <summary>
		/// 幅、高さのペア(Size構造体)
		/// </summary>
		public Size MaskSize
		{
			// If Width or Height is still int.MinValue, the Size constructor gets a negative value
			// and throws.
			get { return new Size(this.Width, this.Height); }
			set { this.Width  = (int)Math.Round(value.Width);
				  this.Height = (int)Math.Round(value.Height);}
		}
		/// <summary>
		/// このオブジェクトの値がこの機能施設でのプライバシーマスク設定値として
		/// 利用されるときの、画像サイズの値
		/// </summary>
		public ImageSizeType BaseImageSizeType = ImageSizeType.HD540;
		/// <summary>
		/// Sizeオブジェクトを読み書きするプロパティ
		/// </summary>
		public Size BaseImageSize
		{
			// This round-trips through the enum, so any assigned size snaps to 480x270 (width up
			// to 720) or to 960x540.
			get { return ConvertImageSizeTypeToSize(BaseImageSizeType); }
			set { BaseImageSizeType = ConvertSizeToImageSizeType(value); }
		}
		/// <summary>
		/// マスクのLeft座標
		/// Top座標とWidth、Heightは画像上の座標およびサイズで記録されている
		/// </summary>
		public int Left = int.MinValue;
		/// <summary>
		/// マスクのTop座標
		/// </summary>
		public int Top = int.MinValue;
		/// <summary>
		/// マスクの幅
		/// </summary>
		public int Width = int.MinValue;
		/// <summary>
		/// マスクの高さ
		/// </summary>
		public int Height = int.MinValue;
		/// <summary>
		/// マスクのホームポジションでのパン位置
		/// </summary>
		private int pan  = int.MinValue;
		/// <summary>
		/// マスクのホームポジションでのチルト位置
		/// </summary>
		private int tilt = int.MinValue;
		/// <summary>
		/// マスクのホームポジションでのズーム値
		/// </summary>
		private int zoom = int.MinValue;
		/// <summary>
		/// マスクのパン値
		/// </summary>
		public int Pan
		{
			// No range check is made here; int.MinValue stays the unset marker that
			// CameraAngleRect and IsEmpty test for.
			get { return pan  ; }
			set { pan  = value; }
		}
		/// <summary>
		/// マスクのチルト値
		/// </summary>
		public int Tilt
		{
			get { return tilt  ; }
			set { tilt = value; }
		}
		/// <summary>
		/// マスクのズーム値
		/// </summary>
		public int Zoom
		{
			get { return zoom ; }
			set { zoom = value; }
		}

		/// <summary>
		/// マスクのパン角度位置
		/// </summary>
		private double degLeft   = double.NaN;
		/// <summary>
		/// マスクのチルト角度位置
		/// </summary>
		private double degTop    = double.NaN;
		/// <summary>
		/// マスクの角度単位での幅
		/// </summary>
		private double degWidth  = double.NaN;
		/// <summary>
		/// マスクの角度単位での高さ
		/// </summary>
		private double degHeight = double.NaN;
		/// <summary>
		/// マスクのパン角度位置
		/// </summary>
		public double DegLeft
		{
			// NaN marks an unset value. SetInfo copies each degree value together with its pixel
			// counterpart.
			get { return degLeft  ; }
			set { degLeft  = value; }
		}
		/// <summary>
		/// マスクのチルト角度位置
		/// </summary>
		public double DegTop
		{
			get { return degTop  ; }
			set { degTop = value; }
		}
		/// <summary>
		/// マスクの角度単位での幅
		/// </summary>
		public double DegWidth
		{
			get { return degWidth  ; }
			set { degWidth = value; }
		}
		/// <summary>
		/// マスクの角度単位での高さ
		/// </summary>
		public double DegHeight
		{
			get { return degHeight  ; }
			set { degHeight = value; }
		}

		/// <summary>
		/// カメラの画角をRectオブジェクトとして記録しているオブジェクト
		/// </summary>
		public Rect CameraAngleRect
		{
			get
			{
				// If any of the three values is unset, no view can be derived, so the result is
				// Rect.Empty.
				if (this.Pan == int.MinValue || this.Tilt == int.MinValue || this.Zoom == int.MinValue)
				{
					return Rect.Empty;
				}
				// The half-width is (Zoom+1)/2 in integer division. The half-height is Zoom*9/32
				// rounded up, which gives a 16:9 box. For example, Zoom=1000 gives Pan±500 and
				// Tilt±282, because (9000+31)/32 is 282.
				int left   = this.Pan  - (this.Zoom + 1) / 2;
				int right  = this.Pan  + (this.Zoom + 1) / 2;
				int top    = this.Tilt + (this.Zoom * 9 + 31) / 32;
				int bottom = this.Tilt - (this.Zoom * 9 + 31) / 32;
				// The Rect's Y holds the larger tilt value, so a higher position in the image
				// means a larger tilt. The example above gives a 1000x564 rectangle.
				return new Rect(left, top, right - left, top - bottom);
			}
		}
		/// <summary>
		/// マスクの設定値に従って、カメラ画角内のマスクのパン・チルトでの
		/// 角度位置を計算し、Rectオブジェクトとして取得するオブジェクト
		/// </summary>
		public Rect DegreeMaskRect
		{
			get
			{
				// Both the view and the complete pixel rectangle must be set; otherwise the result
				// is Rect.Empty.
				Rect ar = CameraAngleRect;
				if (ar.IsEmpty || this.Left == int.MinValue || this.Top == int.MinValue
					|| this.Width == int.MinValue || this.Height == int.MinValue)
				{
					return Rect.Empty;
				}
				Size imageSize = this.BaseImageSize;
				// The ratios map image pixels to view units. With HD540 and Zoom=1000 they are
				// 1000/960 and 564/540.
				double hRatio = ar.Width  / imageSize.Width;
				double vRatio = ar.Height / imageSize.Height;
				Rect maskRect = new Rect(this.Left, this.Top, this.Width, this.Height);
				// Moving down the image lowers the tilt, so Top is subtracted from the view's top.
				// With Pan=0, Tilt=0, Zoom=1000 and a mask at (15,15,240,240), the result is
				// (-484, 266, 250, 251); each part is rounded separately.
				Rect degMaskRect = new Rect(
					(int)Math.Round(ar.Left + maskRect.Left * hRatio),
					(int)Math.Round(ar.Top  - maskRect.Top  * vRatio),
					(int)Math.Round(maskRect.Width * hRatio),
					(int)Math.Round(maskRect.Height * vRatio));
				return degMaskRect;
			}
		}
		/// <summary>
		/// 渡された MaskInfo オブジェクトから更新する項目を指定して値を更新する
		/// </summary>
		/// <param name="newInfo"> 変更するオブジェクト </param>
		/// <param name="item"> 変更する項目を指定するフラグ </param>
		/// <param name="isControlablePT"> パン・チルト制御可能かのフラグ </param>
		public void SetInfo(MaskInfo newInfo, ItemFlag item, bool isControlablePT)
		{
			// A null source leaves every field unchanged.
			if (newInfo == null)
			{
				return;
			}
			// 変更するか否かを選択してから変更
			if ((item & ItemFlag.MaskColorType) != 0)
			{
				this.MaskColorType = newInfo.MaskColorType;
			}
			if ((item & ItemFlag.IsApply) != 0)
			{
				this.IsApply = newInfo.IsApply;
			}
			if ((item & ItemFlag.Left) != 0)
			{
				// Each position or size flag copies the pixel value and its degree value together,
				// so the two stay paired.
				this.Left = newInfo.Left;
				this.DegLeft = newInfo.DegLeft;
			}
			if ((item & ItemFlag.Top) != 0)
			{
				this.Top = newInfo.Top;
				this.DegTop = newInfo.DegTop;
			}
			if ((item & ItemFlag.Width) != 0)
			{
				this.Width = newInfo.Width;
				this.DegWidth = newInfo.DegWidth;
			}
			if ((item & ItemFlag.Height) != 0)
			{
				this.Height = newInfo.Height;
				this.DegHeight = newInfo.DegHeight;
			}
			// For pan and tilt only, a bit that is not set still resets the value to 0 when the
			// camera cannot pan or tilt.
			if ((item & ItemFlag.Pan) != 0)
			{
				this.Pan = newInfo.Pan;
			}
			else if (!isControlablePT)
			{
				// パン制御不可ならば、パンを初期化する
				this.Pan = 0;
			}
			if ((item & ItemFlag.Tilt) != 0)
			{
				this.Tilt = newInfo.Tilt;
			}
			else if (!isControlablePT)
			{
				// チルト制御不可ならば、チルトを初期化する
				this.Tilt = 0;
			}
			// Zoom has no reset branch; if its bit is not set, the old zoom value stays.
			if ((item & ItemFlag.Zoom) != 0)
			{
				this.Zoom = newInfo.Zoom;
			}
		}
        /// <summary>
        /// プログラム起動時にマスクの初期値がない場合
        /// のMASK初期値
        /// </summary>
        public static MaskInfo Default
        {
            get
            {
                // Pan, tilt and zoom stay unset here, so IsEmpty is true and CameraAngleRect is
                // empty for this value until they are assigned.
                return new MaskInfo()
                {
                    MaskColorType = DefaultColor,
                    IsApply = true,
                    Left = 15,
                    Top = 15,
                    Width = 240,
                    Height = 240,
                    BaseImageSizeType = MaskInfo.ImageSizeType.HD540,
                    Pan = int.MinValue,
                    Tilt = int.MinValue,
                    Zoom = int.MinValue,
                    DegLeft = Double.NaN,
                    DegTop = Double.NaN,
                    DegWidth = Double.NaN,
                    DegHeight = Double.NaN,
                };
            }
        }
		/// <summary>
		/// マスク座標等がInt.MinValueの時はtrueを返却し、
        /// マスク座標等にInt.MinValueの値が存在しない場合はfalse。
		/// </summary>
		public bool IsEmpty
		{
			get
			{
                // A zero width or height also counts as empty. Other negative values count as set,
                // and neither the colour nor the degree fields are checked.
                return (Left == int.MinValue ||
						Top == int.MinValue ||
						Width == int.MinValue ||
						Height == int.MinValue ||
						Pan == int.MinValue ||
						Tilt == int.MinValue ||
						Zoom == int.MinValue ||
						Width == 0 ||
						Height == 0);
			}
		}

		#region ICloneable メンバ

		/// <summary>
		/// このオブジェクトの複製を生成する
		/// </summary>
		/// <returns> 複製したオブジェクト </returns>
		public object Clone()
		{
			// Every field is a value type, so the copy shares nothing with the source. The backing
			// fields are assigned directly rather than through the properties.
			return new MaskInfo()
			{
				MaskColorType = this.MaskColorType,
				IsApply = this.IsApply,
				Left = this.Left,
				Top = this.Top,
				Width = this.Width,
				Height = this.Height,
				BaseImageSizeType = this.BaseImageSizeType,
				pan = this.pan,
				tilt = this.tilt,
				zoom = this.zoom,
				degLeft = this.degLeft,
				degTop = this.degTop,
				degWidth = this.degWidth,
				degHeight = this.degHeight,
			};
		}

		#endregion

		#region IEquatable<MaskInfo> メンバ

		/// <summary>
		/// このオブジェクトと渡されたオブジェクトが同値かを判定する
		/// </summary>
		/// <param name="value"> 判定の比較対象 </param>
		/// <returns> 同値ならば true 、そうでないならば false </returns>
		public bool Equals(MaskInfo value)
		{
			// AllItems covers colour, the apply flag, position, size and pan/tilt/zoom.
			// BaseImageSizeType and the degree values are never compared.
			return Equals(value, ItemFlag.AllItems);
		}

		/// <summary>
		/// このオブジェクトと渡されたオブジェクトが指定された項目で同値かを判定する
		/// </summary>
		/// <param name="value"> 判定の比較対象 </param>
		/// <param name="item"> 判定する項目を指定するフラグ </param>
		/// <returns> 同値ならば true 、そうでないならば false </returns>
		public bool Equals(MaskInfo value, ItemFlag item)
		{
			// Only fields whose bit is set in item are compared. With ItemFlag.None, any non-null
			// value is equal.
			if (value == null)
			{
				return false;
			}
			// 比較するか否かを選択してから比較
			if ((item & ItemFlag.MaskColorType) != 0 && this.MaskColorType != value.MaskColorType)
			{
				return false;
			}
			if ((item & ItemFlag.IsApply) != 0 && this.IsApply != value.IsApply)
			{
				return false;
			}
			if ((item & ItemFlag.Left) != 0 && this.Left != value.Left)
			{
				return false;
			}
			if ((item & ItemFlag.Top) != 0 && this.Top != value.Top)
			{
				return false;
			}
			if ((item & ItemFlag.Width) != 0 && this.Width != value.Width)
			{
				return false;
			}
			if ((item & ItemFlag.Height) != 0 && this.Height != value.Height)
			{
				return false;
			}
			if ((item & ItemFlag.Pan) != 0 && this.Pan != value.Pan)
			{
				return false;
			}
			if ((item & ItemFlag.Tilt) != 0 && this.Tilt != value.Tilt)
			{
				return false;
			}
			if ((item & ItemFlag.Zoom) != 0 && this.Zoom != value.Zoom)
			{
				return false;
			}
			return true;
		}

		#endregion

		/// <summary>
		/// マスクの色を表す列挙型
		/// </summary>
		public enum ColorType
		{
			/// <summary>
			/// ConvertColorToColorType walks these values in numeric order and returns the first
			/// match, so OutOfRange, which maps to black, is never returned by that conversion.
			/// </summary>
			Black,
			Blue,
			Cyan,
			Green,
			Yellow,
			Red,
			Magenta,
			White,
			Gray,
			OutOfRange
		}

		/// <summary>
		/// マスクのデフォルトの色
		/// </summary>
		public const ColorType DefaultColor = ColorType.Black;

		/// <summary>
		/// マスクの色と色タイプの相互変換に使用する色情報
		/// </summary>
		private static readonly byte[] MASK_COLOR_BLACK   = new byte[] {0, 0, 0};
		/// <summary>
		/// Each array holds the red, green and blue bytes in the order Color.FromRgb takes them,
		/// and is read by index 0 to 2.
		/// </summary>
		private static readonly byte[] MASK_COLOR_BLUE    = new byte[] {0, 0, 255};
		private static readonly byte[] MASK_COLOR_CYAN    = new byte[] {0, 255, 255};
		private static readonly byte[] MASK_COLOR_GREEN   = new byte[] {0, 255, 0};
		private static readonly byte[] MASK_COLOR_YELLOW  = new byte[] {255, 255, 0};
		private static readonly byte[] MASK_COLOR_RED     = new byte[] {255, 0, 0};
		private static readonly byte[] MASK_COLOR_MAGENTA = new byte[] {255, 0, 255};
		private static readonly byte[] MASK_COLOR_WHITE   = new byte[] {255, 255, 255};
		private static readonly byte[] MASK_COLOR_GRAY    = new byte[] {97, 97 ,97};

		/// <summary>
		/// マスクの色の列挙型を Mask 色に変換する
		/// </summary>
		/// <param name="type"> 色列挙型 </param>
		/// <returns> 変換後の色 </returns>
		public static Color ConvertColorTypeToColor(ColorType type)
		{
			// OutOfRange and any value cast from outside the enum fall through to the default
			// branch and give black.
			switch(type)
			{
			case ColorType.Black:
				return Color.FromRgb(MASK_COLOR_BLACK[0]
					,MASK_COLOR_BLACK[1]
					,MASK_COLOR_BLACK[2]);
			case ColorType.Blue:
				return Color.FromRgb(MASK_COLOR_BLUE[0]
					,MASK_COLOR_BLUE[1]
					,MASK_COLOR_BLUE[2]);
			case ColorType.Cyan:
				return Color.FromRgb(MASK_COLOR_CYAN[0]
					,MASK_COLOR_CYAN[1]
					,MASK_COLOR_CYAN[2]);
			case ColorType.Green:
				return Color.FromRgb(MASK_COLOR_GREEN[0]
					,MASK_COLOR_GREEN[1]
					,MASK_COLOR_GREEN[2]);
			case ColorType.Yellow:
				return Color.FromRgb(MASK_COLOR_YELLOW[0]
					,MASK_COLOR_YELLOW[1]
					,MASK_COLOR_YELLOW[2]);
			case ColorType.Red:
				return Color.FromRgb(MASK_COLOR_RED[0]
					,MASK_COLOR_RED[1]
					,MASK_COLOR_RED[2]);
			case ColorType.Magenta:
				return Color.FromRgb(MASK_COLOR_MAGENTA[0]
					,MASK_COLOR_MAGENTA[1]
					,MASK_COLOR_MAGENTA[2]);
			case ColorType.White:
				return Color.FromRgb(MASK_COLOR_WHITE[0]
					,MASK_COLOR_WHITE[1]
					,MASK_COLOR_WHITE[2]);
			case ColorType.Gray:
				return Color.FromRgb(MASK_COLOR_GRAY[0]
					,MASK_COLOR_GRAY[1]
				 ,MASK_COLOR_GRAY[2]);
			default:
				return Color.FromRgb(MASK_COLOR_BLACK[0]
					,MASK_COLOR_BLACK[1]
					,MASK_COLOR_BLACK[2]);
			}
		}

		/// <summary>
		/// マスクの色を色列挙型に変換する
		/// </summary>
		/// <param name="color"> マスクの色 </param>
		/// <returns> 変換後の色列挙型 </returns>
		public static ColorType ConvertColorToColorType(Color color)
		{
			// Color equality includes alpha. FromRgb always gives alpha 255, so a partly
			// transparent input never matches and falls through to Black.
			foreach (ColorType ct in Enum.GetValues(typeof(ColorType)))
			{
				if (color == ConvertColorTypeToColor(ct))
				{
					return ct;
				}
			}
			// 該当する色がない場合
			return ColorType.Black;
		}

		/// <summary>
		/// 画像のサイズを表す列挙型
		/// </summary>
		public enum ImageSizeType
		{
			/// <summary>
			/// Default is an alias of HD540, not a separate value.
			/// </summary>
			HD270,
			HD540,
			Default = HD540
		}
		/// <summary>
		/// 画像のサイズ列挙型をSizeオブジェクトに変換する
		/// </summary>
		/// <param name="sizeType"> サイズの列挙型 </param>
		/// <returns> 変換後サイズ </returns>
		public static Size ConvertImageSizeTypeToSize(ImageSizeType sizeType)
		{
			// Values cast from outside the enum get the 960x540 branch.
			switch (sizeType)
			{
				case ImageSizeType.HD270:
					return new Size(480, 270);
				case ImageSizeType.HD540:
				default:
					return new Size(960, 540);
			}
		}
		/// <summary>
		/// Sizeオブジェクトを画像のサイズ列挙型に変換する
		/// </summary>
		/// <param name="size"> 画像のサイズ </param>
		/// <returns> 変換後サイズの列挙型 </returns>
		public static ImageSizeType ConvertSizeToImageSizeType(Size size)
		{
			// An empty or NaN size keeps HD540. Otherwise only the width decides, with 720 as the
			// cut: 640 gives HD270 and 800 gives HD540.
			ImageSizeType type = ImageSizeType.HD540;
			if (!size.IsEmpty && !double.IsNaN(size.Width) && !double.IsNaN(size.Height))
			{
				if (size.Width <= 720d)
				{
					type = ImageSizeType.HD270;
				}
				else
				{
					type = ImageSizeType.HD540;
				}
			}
			return type;
		}

		/// <summary>
		/// 楕円球工程用
		/// マスク座標値を最小値：0 最大値：解像度 範囲内に制限して取得
		/// </summary>
		public int[] GetRoundMaskSize(int[] oldMask)
		{
			// The array is read as [left, top, width, height] and must have at least four
			// elements. The input is not changed; a new array is returned.
			int w_left   = oldMask[0];
			int w_top    = oldMask[1];
			int w_width  = oldMask[2];
			int w_height = oldMask[3];

			//Width
			if (w_width <= 0)
			{
				// A width or height of zero or less becomes 1, so the mask never collapses.
				w_width = 1;
			}
			//Height
			if (w_height <= 0)
			{
				w_height = 1;
			}
			//マスク座標値を最小値：0 最大値：解像度 範囲内に制限
			//Left
			if (w_left < 0)
			{
				w_left = 0;
			}
			// If the right edge goes past 960, the width is first capped at 960 and then the mask
			// is shifted left to end at the edge. Left=900 with width 100 gives left 860; width
			// 1200 gives width 960 and left 0.
			if (w_left + w_width > MAX_LEFT_WIDTH_VALUE)
			{
				if (w_width > MAX_LEFT_WIDTH_VALUE)
				{
					w_width = MAX_LEFT_WIDTH_VALUE;
				}
				w_left = MAX_LEFT_WIDTH_VALUE - w_width;
			}
			//Top
			if (w_top < 0)
			{
				w_top = 0;
			}
			// Same rule vertically against 540: top=500 with height 100 gives top 440.
			if (w_top + w_height > MAX_TOP_HEIGHT_VALUE)
			{
				if (w_height > MAX_TOP_HEIGHT_VALUE)
				{
					w_height = MAX_TOP_HEIGHT_VALUE;
				}
				w_top = MAX_TOP_HEIGHT_VALUE - w_height;
			}
            // The result keeps the input's order of left, top, width, height.
            int[] maskinfo = new int[4] {
				w_left,
				w_top,
				w_width,
				w_height
			};
			return maskinfo;
		}

		/// <summary>
		/// Image stabiliser mode of the camera (c.1.is: off, on1, on2)
		/// </summary>
		public enum ISMode
		{
			/// <summary>
			/// The values are set explicitly as 0, 1 and 2.
			/// </summary>
			Off = 0,
			On1 = 1,
			On2 = 2
		}

		/// <summary>
		/// マスク座標更新項目種別
		/// </summary>
		[Flags]
		public enum ItemFlag
		{
			None = 0,
			MaskColorType = 0x00000001,
			IsApply = 0x00000002,
			Left = 0x00000004,
			Top = 0x00000008,
			Width = 0x00000010,
			Height = 0x00000020,
			/// <summary>
			/// LocationItems covers position, size and pan/tilt/zoom, but not colour or the apply
			/// flag. C# allows it to use Pan, Tilt and Zoom before they are declared.
			/// </summary>
			LocationItems = Left | Top | Width | Height | Pan | Tilt | Zoom,
			Pan = 0x0000040,
			Tilt = 0x0000100,
			Zoom = 0x0000200,
			/// <summary>
			/// 0x37F is the OR of all nine single-bit members; bit 0x80 is not used.
			/// </summary>
			AllItems = 0x0000037F
		}
	}
}
