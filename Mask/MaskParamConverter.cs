/*
 * Converts a mask rectangle between camera angles and pixel positions on a fixed 960×540 image of
 * the current view, using integer table trigonometry in hundredths of a degree. Callers set the
 * camera state with SetCamParam, SetIS and optionally SetWideMax, load the mask with
 * SetMaskParamDeg or SetMaskParamPixels, run ConvertDegToPixels or ConvertPixelsToDeg, and read
 * the other form through the getters. Degrees-to-pixels projects the four mask corners into the
 * camera frame and averages their atan offsets. Pixels-to-degrees searches a coarse and then a
 * fine grid of angles, reusing that projection, for the position whose top-left lands nearest the
 * stored pixels.
 */
namespace Selnevel.AdminTool.Mask {
    using System;
    using System.Windows;

    /// <summary>
    /// Angles are integers in hundredths of a degree, with 36000 as a full turn. cam_zoom is used
    /// as the angle spanning the full image width at magnification 1, so pixels per angle unit is
    /// img_width * mag / cam_zoom.
    /// </summary>
    public class MaskParamConverter {
        private const int MASK_REND_WIDTH = 960;
        private const int MASK_REND_HEIGHT = 540;
        private const int MASK_REND_CENTER_H = 480;
        private const int MASK_REND_CENTER_V = 270;
        private const int MASK_VIEW_H_MIN = 1;
        private const int MASK_VIEW_V_MIN = 1;
        private const int DELTA_CCD_X = 0;
        private const int DELTA_CCD_Y = 0;
        private const int DELTA_CCD_Z = 0;
        private const int MIN_CAM_ZOOM = 1;
        private const int MAX_CAM_ZOOM = 30000;
        private const int MIN_MASK_PAN = -27000;
        private const int MAX_MASK_PAN = 27000;
        private const int MIN_MASK_TILT = -27000;
        private const int MAX_MASK_TILT = 27000;
        private const int MIN_MASK_WANGLE = 1;
        private const int MAX_MASK_WANGLE = 36000;
        private const int MIN_MASK_HANGLE = 1;
        private const int MAX_MASK_HANGLE = 36000;
        private const int SCAN_DEG_P0 = 40;
        private const int SCAN_DIVISION_T0 = 100;
        private const int SCAN_RANGE_P1 = 10;
        private const int SCAN_RANGE_T1 = 10;
        private const double MAG_ISON1 = 1.2;
        private const double MAG_ISON2 = 2.0;
        /// <summary>
        /// TAN_VALUE_PRECISION scales tangents passed to ATan10000. ATAN_VALUE_PRECISION scales
        /// both the Cos1000/Sin1000 results and the ATan10000 outputs, so 90 degrees comes back as
        /// 90000.
        /// </summary>
        private const int TAN_VALUE_PRECISION = 10000;
        private const int ATAN_VALUE_PRECISION = 1000;
        private const int ATAN_LIMIT_VALUE = 90000;
        private const int MASK_TRIGO_DEG = 91;
        private int img_width;
        private int img_height;
        private int img_center_x;
        private int img_center_y;
        private int mask_min_width;
        private int mask_min_height;
        private int cam_pan;
        private int cam_tilt;
        private int cam_zoom;
        private int mask_pan;
        private int mask_tilt;
        private int mask_wangle;
        private int mask_hangle;
        private int mask_x;
        private int mask_y;
        private int mask_width;
        private int mask_height;
        /// <summary>
        /// Set by SetIS to 1.2 or 2.0, otherwise 1, so the same angle covers more pixels when
        /// magnified.
        /// </summary>
        private double mag;
        /// <summary>
        /// Example: img_width 960, cam_zoom 6000, wangle 600 and mag 1 give 960*600/6000 = 96
        /// pixels; mag 2 gives 192. The cast truncates.
        /// </summary>
        private int ConvertWangleToWidth(int wangle) {
            return (int)((double)this.img_width * wangle * this.mag / this.cam_zoom);
        }
        /// <summary>
        /// The width, not the height, scales the vertical axis too, so one angle unit is the same
        /// number of pixels both ways.
        /// </summary>
        private int ConvertHangleToHeight(int hangle) {
            return (int)((double)this.img_width * hangle * this.mag / this.cam_zoom);
        }
        /// <summary>
        /// Inverse of ConvertWangleToWidth, rounded up: 96 pixels at cam_zoom 6000 gives 600, while
        /// 97 gives ceil(606.25) = 607.
        /// </summary>
        private int ConvertWidthToWangle(int width) {
            return (int)System.Math.Ceiling((double)this.cam_zoom * width / (this.img_width * this.mag));
        }
        private int ConvertHeightToHangle(int height) {
            return (int)System.Math.Ceiling((double)this.cam_zoom * height / (this.img_width * this.mag));
        }
        private int cam_wide_max = 6040;
        private int dx_limit = 467;
        public MaskParamConverter() {
            this.img_width = MaskParamConverter.MASK_REND_WIDTH;
            this.img_height = MaskParamConverter.MASK_REND_HEIGHT;
            this.img_center_x = MaskParamConverter.MASK_REND_CENTER_H;
            this.img_center_y = MaskParamConverter.MASK_REND_CENTER_V;
            this.mask_min_width = MaskParamConverter.MASK_VIEW_H_MIN;
            this.mask_min_height = MaskParamConverter.MASK_VIEW_V_MIN;
            this.mag = 1;
            mask_SetTrigoTbl();
            // Must follow mask_SetTrigoTbl because Cos1000 and Sin1000 read the static table.
            // dx_limit is the forward component, scaled by 1000, at or below which
            // ConvertDegToPixels marks a corner out of view. SetWideMax recomputes it with the
            // same formula, so the two lines must stay in step.
            this.dx_limit = (Cos1000(((this.cam_wide_max * 9) / 16) >> 1) * Cos1000(4500) * Cos1000(10140 - (this.cam_wide_max >> 1)) + Sin1000(((this.cam_wide_max * 9) / 16) >> 1) * Sin1000(4500) * MaskParamConverter.ATAN_VALUE_PRECISION) / 1000000;
        }
        public int GetMaskPan() {
            return this.mask_pan;
        }
        public int GetMaskTilt() {
            return this.mask_tilt;
        }
        public int GetMaskWangle() {
            return this.mask_wangle;
        }
        public int GetMaskHangle() {
            return this.mask_hangle;
        }
        public int GetMaskX() {
            return this.mask_x;
        }
        public int GetMaskY() {
            return this.mask_y;
        }
        public int GetMaskWidth() {
            return this.mask_width;
        }
        public int GetMaskHeight() {
            return this.mask_height;
        }
        /// <summary>
        /// % keeps the sign, so -100 stays -100 and 36100 becomes 100. Zoom is clamped to 1..30000,
        /// so after this call the divisions by cam_zoom have a nonzero divisor.
        /// </summary>
        public bool SetCamParam(int pan, int tilt, int zoom) {
            this.cam_pan = pan % 36000;
            this.cam_tilt = tilt % 36000;
            if (zoom < MaskParamConverter.MIN_CAM_ZOOM) {
                this.cam_zoom = MaskParamConverter.MIN_CAM_ZOOM;
            } else if (zoom > MaskParamConverter.MAX_CAM_ZOOM) {
                this.cam_zoom = MaskParamConverter.MAX_CAM_ZOOM;
            } else {
                this.cam_zoom = zoom;
            }
            return true;
        }
        public bool SetIS(int IS) {
            if (IS == 1) {
                this.mag = MaskParamConverter.MAG_ISON1;
            } else if (IS == 2) {
                this.mag = MaskParamConverter.MAG_ISON2;
            } else {
                this.mag = 1.00;
            }
            return true;
        }
        public bool SetWideMax(int wide_max) {
            this.cam_wide_max = wide_max;
            this.dx_limit = (Cos1000(((this.cam_wide_max * 9) / 16) >> 1) * Cos1000(4500) * Cos1000(10140 - (this.cam_wide_max >> 1)) + Sin1000(((this.cam_wide_max * 9) / 16) >> 1) * Sin1000(4500) * MaskParamConverter.ATAN_VALUE_PRECISION) / 1000000;
            return true;
        }
        /// <summary>
        /// Angle sizes are clamped to 1..36000 and then capped to what fits in the image: wangle at
        /// cam_zoom, hangle at ceil(cam_zoom * img_height / img_width). Because the cap reads
        /// cam_zoom, SetCamParam must run first; for example, cam_zoom 6000 caps hangle at 3375.
        /// </summary>
        public bool SetMaskParamDeg(int pan, int tilt, int wangle, int hangle) {
            this.mask_pan = pan % 36000;
            this.mask_tilt = tilt % 36000;
            if (wangle < MaskParamConverter.MIN_MASK_WANGLE) {
                this.mask_wangle = MaskParamConverter.MIN_MASK_WANGLE;
            } else if (wangle > MaskParamConverter.MAX_MASK_WANGLE) {
                this.mask_wangle = MaskParamConverter.MAX_MASK_WANGLE;
            } else {
                this.mask_wangle = wangle;
            }
            if (hangle < MaskParamConverter.MIN_MASK_HANGLE) {
                this.mask_hangle = MaskParamConverter.MIN_MASK_HANGLE;
            } else if (hangle > MaskParamConverter.MAX_MASK_HANGLE) {
                this.mask_hangle = MaskParamConverter.MAX_MASK_HANGLE;
            } else {
                this.mask_hangle = hangle;
            }
            if (this.mask_wangle > this.cam_zoom) {
                this.mask_wangle = this.cam_zoom;
            }
            if (this.mask_hangle > (int)System.Math.Ceiling((double)this.cam_zoom * this.img_height / this.img_width)) {
                this.mask_hangle = (int)System.Math.Ceiling((double)this.cam_zoom * this.img_height / this.img_width);
            }
            return true;
        }
        public bool SetMaskParamPixels(int x, int y, int width, int height) {
            // Rejects a rectangle that is not wholly inside the image and leaves the earlier pixel
            // values untouched. x + width may equal img_width.
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > this.img_width || y + height > this.img_height) {
                return false;
            }
            this.mask_x = x;
            this.mask_y = y;
            this.mask_width = width;
            this.mask_height = height;
            return true;
        }
        /// <summary>
        /// Writes straight into the mask pixel fields with err_check false, so corners outside the
        /// view still give a result. It fails only when a corner's forward component is exactly
        /// zero.
        /// </summary>
        public bool ConvertDegToPixels() {
            return this.ConvertDegToPixels(this.mask_pan, this.mask_tilt, this.mask_wangle, this.mask_hangle, ref this.mask_x, ref this.mask_y, ref this.mask_width, ref this.mask_height, false);
        }
        /// <summary>
        /// Each corner direction is rotated into camera terms: dx is the forward component, dy the
        /// horizontal and dz the vertical, all scaled by 1000. Corners run (pan, tilt),
        /// (pan+wangle, tilt), (pan+wangle, tilt+hangle), (pan, tilt+hangle), and each step updates
        /// only the angle that changes. The summed atan offsets place the centre, while width and
        /// height come straight from the angle sizes.
        /// </summary>
        private bool ConvertDegToPixels(int mask_pan, int mask_tilt, int mask_wangle, int mask_hangle, ref int mask_x_ptr, ref int mask_y_ptr, ref int mask_width_ptr, ref int mask_height_ptr, bool err_check) {
            int pan_diff = 0;
            int sin_pan = 0;
            int cos_pan = 0;
            int cos_cam_tilt = 0;
            int sin_tilt = 0;
            int sin_cam_tilt = 0;
            int cos_tilt = 0;
            int dx = 0;
            int dy = 0;
            int dz = 0;
            int atan_h = 0;
            int atan_v = 0;
            int sum_h = 0;
            int sum_v = 0;
            bool in_view = true;
            int corner;
            cos_cam_tilt = Cos1000(this.cam_tilt);
            sin_cam_tilt = Sin1000(this.cam_tilt);
            corner = 0;
            while (corner < 4) {
                if (corner == 0) {
                    // Only the first corner reduces the difference modulo 36000. The later corners
                    // add or subtract wangle unreduced, which Cos1000 folds back itself.
                    pan_diff = (mask_pan - this.cam_pan) % 36000;
                    sin_pan = Sin1000(pan_diff);
                    cos_pan = Cos1000(pan_diff);
                    cos_tilt = Cos1000(mask_tilt);
                    sin_tilt = Sin1000(mask_tilt);
                } else if (corner == 1) {
                    pan_diff = (pan_diff + mask_wangle);
                    sin_pan = Sin1000(pan_diff);
                    cos_pan = Cos1000(pan_diff);
                } else if (corner == 2) {
                    cos_tilt = Cos1000(mask_tilt + mask_hangle);
                    sin_tilt = Sin1000(mask_tilt + mask_hangle);
                } else if (corner == 3) {
                    pan_diff = (pan_diff - mask_wangle);
                    sin_pan = Sin1000(pan_diff);
                    cos_pan = Cos1000(pan_diff);
                }
                // Each term multiplies three values scaled by 1000 (the extra 1000 supplies the
                // third factor in the second term), so dividing by 1000000 leaves dx scaled by
                // 1000.
                dx = (cos_tilt * cos_cam_tilt * cos_pan + sin_tilt * sin_cam_tilt * MaskParamConverter.ATAN_VALUE_PRECISION) / 1000000;

                // in_view never returns to true, so one corner at or below dx_limit marks the
                // whole mask. With err_check this causes a false return only when the fourth
                // corner is reached.
                if (dx <= this.dx_limit) {
                    if (in_view == true) {
                        in_view = false;
                    }
                }
                if (err_check == true && corner == 3 && in_view == false) {
                    return false;
                }
                dy = sin_pan * cos_tilt / MaskParamConverter.ATAN_VALUE_PRECISION;
                dz = (sin_tilt * cos_cam_tilt * MaskParamConverter.ATAN_VALUE_PRECISION - cos_tilt * sin_cam_tilt * cos_pan) / 1000000;
                // A negative forward component is made positive, so the ratios keep only the sign
                // of dy and dz. A zero would divide by zero, so the conversion fails instead.
                if (dx < 0) {
                    dx = -dx;
                } else if (dx == 0) {
                    return false;
                }
                // dz * 10000 / dx is the tangent in ATan10000's input scale, and the result is in
                // thousandths of a degree.
                atan_v = ATan10000(dz * MaskParamConverter.TAN_VALUE_PRECISION / dx);
                atan_h = ATan10000(dy * MaskParamConverter.TAN_VALUE_PRECISION / dx);
                sum_h = sum_h + atan_h;
                sum_v = sum_v + atan_v;
                corner++;
            }
            mask_width_ptr = this.ConvertWangleToWidth(mask_wangle);
            mask_height_ptr = this.ConvertHangleToHeight(mask_hangle);
            if (mask_width_ptr < this.mask_min_width) {
                mask_width_ptr = this.mask_min_width;
            }
            if (mask_height_ptr < this.mask_min_height) {
                mask_height_ptr = this.mask_min_height;
            }
            // sum_h adds four angles in thousandths of a degree. Dividing by 4 averages them and
            // dividing by 10 gives hundredths to match cam_zoom; img_width * mag / cam_zoom then
            // turns that into pixels. Subtracting half the width gives the left edge. The vertical
            // line subtracts because pixel y grows downward.
            mask_x_ptr = (int)(this.img_center_x - mask_width_ptr / 2 + sum_h * this.img_width * this.mag / (this.cam_zoom * 4 * 10));
            mask_y_ptr = (int)(this.img_center_y - mask_height_ptr / 2 - sum_v * this.img_width * this.mag / (this.cam_zoom * 4 * 10));
            return true;
        }
        /// <summary>
        /// Sizes are converted to angles once, rounded up. Each candidate pan/tilt is then
        /// projected with err_check true and kept if its top-left lies inside the image and is
        /// nearer, by squared distance, to mask_x, mask_y. Pass 0 scans pan -27000..9000 in steps
        /// of 40 and tilt cam_tilt±cam_zoom in steps of ceil(cam_zoom/100). Pass 1 rescans ±10
        /// coarse steps around the best in steps of 1.
        /// </summary>
        public bool ConvertPixelsToDeg() {
            int pix_x = 0;
            int pix_y = 0;
            int pix_width = 0;
            int pix_height = 0;
            long dist = 0;
            long min_dist = 0;
            int found_pan = 0;
            int found_tilt = 0;
            int wangle;
            int hangle;
            int found = 0;
            int min_pan;
            int max_pan;
            int min_tilt;
            int max_tilt;
            int pan_step;
            int tilt_step;
            int pass;
            int tilt;
            int pan;
            wangle = this.ConvertWidthToWangle(this.mask_width);
            hangle = this.ConvertHeightToHangle(this.mask_height);
            found = 0;
            min_pan = MaskParamConverter.MIN_MASK_PAN;
            max_pan = 9000;
            min_tilt = this.cam_tilt - this.cam_zoom;
            max_tilt = this.cam_tilt + this.cam_zoom;
            pan_step = MaskParamConverter.SCAN_DEG_P0;
            // Example: cam_zoom 6000 gives tilt_step 60, so before range correction pass 0 scans
            // 200 tilt rows of 900 pans and pass 1 scans 1200 rows of 800 pans.
            tilt_step = (int)System.Math.Ceiling((double)this.cam_zoom / MaskParamConverter.SCAN_DIVISION_T0);
            // Starts at the squared image diagonal, 960² + 540² = 1213200, so a candidate must be
            // nearer than that to count.
            min_dist = this.img_width * this.img_width + this.img_height * this.img_height;
            pass = 0;
            while (pass < 2) {
                if (pass > 0) {
                    min_pan = found_pan - MaskParamConverter.SCAN_RANGE_P1 * pan_step;
                    max_pan = found_pan + MaskParamConverter.SCAN_RANGE_P1 * pan_step;
                    min_tilt = found_tilt - MaskParamConverter.SCAN_RANGE_T1 * tilt_step;
                    max_tilt = found_tilt + MaskParamConverter.SCAN_RANGE_T1 * tilt_step;
                    pan_step = 1;
                    tilt_step = 1;
                }
                this.CorrectPanoramaRange(ref min_pan, ref max_pan, ref min_tilt, ref max_tilt);
                tilt = min_tilt;
                while (tilt < max_tilt) {
                    pan = min_pan;
                    while (pan < max_pan) {
                        if (this.ConvertDegToPixels(pan, tilt, wangle, hangle, ref pix_x, ref pix_y, ref pix_width, ref pix_height, true) && pix_x >= 0 && pix_x < this.img_width && pix_y >= 0 && pix_y < this.img_height) {
                            dist = (pix_x - this.mask_x) * (pix_x - this.mask_x) + (pix_y - this.mask_y) * (pix_y - this.mask_y);
                            if (min_dist > dist) {
                                min_dist = dist;
                                found_pan = pan;
                                found_tilt = tilt;
                                found = 1;
                            }
                            // An exact match ends the search at once, even in the coarse pass, and
                            // stores the result as the method's end does.
                            if (dist == 0) {
                                this.mask_pan = found_pan;
                                this.mask_tilt = found_tilt;
                                this.mask_wangle = wangle;
                                this.mask_hangle = hangle;
                                return true;
                            }
                        }
                        pan += pan_step;
                    }
                    tilt += tilt_step;
                }
                // found is never reset, so this can only fail in pass 0. The method then returns
                // false and leaves the mask angles unchanged.
                if (found == 0) {
                    return false;
                }
                pass++;
            }
            this.mask_pan = found_pan;
            this.mask_tilt = found_tilt;
            this.mask_wangle = wangle;
            this.mask_hangle = hangle;
            return true;
        }
        /// <summary>
        /// Keeps scan ranges within -27000..27000 by shifting a range that overruns one end by a
        /// full turn and clamping its other end. Example: a fine range of -27400..-26600 becomes
        /// 8600..9400, the same directions plus 36000. The tilt branches return early once
        /// adjusted.
        /// </summary>
        private void CorrectPanoramaRange(ref int min_mp, ref int max_mp, ref int min_mt, ref int max_mt) {
            if (min_mp < MaskParamConverter.MIN_MASK_PAN) {
                min_mp = min_mp + 36000;
                if (max_mp + 36000 > MaskParamConverter.MAX_MASK_PAN) {
                    max_mp = MaskParamConverter.MAX_MASK_PAN;
                } else {
                    max_mp = max_mp + 36000;
                }
            } else if (max_mp > MaskParamConverter.MAX_MASK_PAN) {
                max_mp = max_mp - 36000;
                if (min_mp - 36000 < MaskParamConverter.MIN_MASK_PAN) {
                    min_mp = MaskParamConverter.MIN_MASK_PAN;
                } else {
                    min_mp = min_mp - 36000;
                }
            }
            if (min_mt < MaskParamConverter.MIN_MASK_TILT) {
                min_mt = min_mt + 36000;
                if (max_mt + 36000 > MaskParamConverter.MAX_MASK_TILT) {
                    max_mt = MaskParamConverter.MAX_MASK_TILT;
                    return;
                }
                max_mt = max_mt + 36000;
                return;
            }
            if (max_mt > MaskParamConverter.MAX_MASK_TILT) {
                max_mt = max_mt - 36000;
                if (min_mt - 36000 < MaskParamConverter.MIN_MASK_TILT) {
                    min_mt = MaskParamConverter.MIN_MASK_TILT;
                    return;
                }
                min_mt = min_mt - 36000;
            }
        }
        /// <summary>
        /// Fills one entry per whole degree from 0 to 90 with cos×1000 and tan×10000. 0 and 60
        /// degrees get exact cosines, and 90 degrees gets int.MaxValue as its tangent, which ends
        /// ATan10000's upward scan. Every constructor call refills the shared table.
        /// </summary>
        private static void mask_SetTrigoTbl() {
            for (int deg = 0; deg < MaskParamConverter.MASK_TRIGO_DEG; deg++) {
                if (deg == 0) {
                    MaskParamConverter.trigoTbl[deg].cos = MaskParamConverter.ATAN_VALUE_PRECISION;
                } else if (deg == 60) {
                    MaskParamConverter.trigoTbl[deg].cos = 500;
                } else {
                    MaskParamConverter.trigoTbl[deg].cos = (int)(System.Math.Cos(deg * System.Math.PI / 180) * 1000);
                }
                if (deg != 90) {
                    MaskParamConverter.trigoTbl[deg].tan = (int)(System.Math.Tan(deg * System.Math.PI / 180) * 10000);
                } else {
                    MaskParamConverter.trigoTbl[deg].tan = int.MaxValue;
                }
            }
        }
        /// <summary>
        /// Returns cosine×1000 for hundredths of a degree by interpolating between whole-degree
        /// entries. It folds the angle into -18000..18000, takes the absolute value, and uses
        /// -cos(180°-a) beyond 9000. Example: 4550 reads entries 707 and 694 and returns 707 -
        /// 13*50/100 = 701, while 27000 folds to 9000.
        /// </summary>
        private static int Cos1000(int deg100) {
            int ret;
            int idx;
            int low;
            int offset;
            deg100 %= 36000;
            if (deg100 > 18000) {
                deg100 = -(36000 - deg100);
            } else if (deg100 < -18000) {
                deg100 = -(-36000 - deg100);
            }
            deg100 = System.Math.Abs(deg100);
            if (deg100 <= 9000) {
                idx = deg100 / MaskParamConverter.SCAN_DIVISION_T0;
                ret = MaskParamConverter.trigoTbl[idx].cos;
                offset = deg100 % MaskParamConverter.SCAN_DIVISION_T0;
                if (offset != 0) {
                    low = MaskParamConverter.trigoTbl[idx + 1].cos;
                    ret = ret - ((ret - low) * offset / MaskParamConverter.SCAN_DIVISION_T0);
                }
            } else {
                deg100 = 18000 - deg100;
                idx = deg100 / MaskParamConverter.SCAN_DIVISION_T0;
                ret = -MaskParamConverter.trigoTbl[idx].cos;
                offset = deg100 % MaskParamConverter.SCAN_DIVISION_T0;
                if (offset != 0) {
                    low = -MaskParamConverter.trigoTbl[idx + 1].cos;
                    ret = ret - ((ret - low) * offset / MaskParamConverter.SCAN_DIVISION_T0);
                }
            }
            return ret;
        }
        /// <summary>
        /// 9000 - deg100 may be negative or exceed a full turn; Cos1000 folds it back.
        /// </summary>
        private static int Sin1000(int deg100) {
            return MaskParamConverter.Cos1000(9000 - deg100);
        }
        /// <summary>
        /// Turns a tangent×10000 into an angle in thousandths of a degree by finding the first
        /// table entry above it and interpolating from the one below. Example: 5000 stops at entry
        /// 27 (5095) over entry 26 (4877), giving 26000 + 123*1000/218 = 26564. Negative inputs are
        /// solved as positive and negated.
        /// </summary>
        private int ATan10000(int tan_val) {
            int tan_idx;
            int negative;
            int low;
            int ret;
            tan_idx = 0;
            negative = 0;
            low = 0;
            ret = 0;
            if (tan_val == int.MaxValue) {
                return MaskParamConverter.ATAN_LIMIT_VALUE;
            }
            if (tan_val == -int.MaxValue) {
                return -MaskParamConverter.ATAN_LIMIT_VALUE;
            }
            if (tan_val == 0) {
                return 0;
            }
            if (tan_val < 0) {
                negative = 1;
                tan_val = -tan_val;
            }
            // The scan starts from a coarse index found by shifting, with a separate estimate for
            // the steeper part of the table, and moves up until an entry exceeds tan_val. Above
            // entry 82, the int.MaxValue at entry 90 stops it, since an int.MaxValue input has
            // already returned.
            if (tan_val <= MaskParamConverter.trigoTbl[55].tan) {
                tan_idx = tan_val >> 8;
                while (tan_val >= MaskParamConverter.trigoTbl[tan_idx].tan) {
                    tan_idx++;
                }
            } else if (tan_val <= MaskParamConverter.trigoTbl[82].tan) {
                tan_idx = ((tan_val - MaskParamConverter.trigoTbl[55].tan) >> 11) + 55;
                while (tan_val >= MaskParamConverter.trigoTbl[tan_idx].tan) {
                    tan_idx++;
                }
            } else {
                tan_idx = 82;
                while (tan_val >= MaskParamConverter.trigoTbl[tan_idx].tan) {
                    tan_idx++;
                }
            }
            // Avoids dividing by zero when neighbouring entries are equal, treating the value as
            // lying at the lower degree.
            if (MaskParamConverter.trigoTbl[tan_idx].tan - MaskParamConverter.trigoTbl[tan_idx - 1].tan == 0) {
                low = 0;
            } else {
                low = (tan_val - MaskParamConverter.trigoTbl[tan_idx - 1].tan) * MaskParamConverter.ATAN_VALUE_PRECISION / (MaskParamConverter.trigoTbl[tan_idx].tan - MaskParamConverter.trigoTbl[tan_idx - 1].tan);
            }
            ret = (tan_idx - 1) * MaskParamConverter.ATAN_VALUE_PRECISION + low;
            if (negative == 1) {
                ret = -ret;
            }
            return ret;
        }
        private static MaskParamConverter.TRIGO_T[] trigoTbl = new MaskParamConverter.TRIGO_T[MaskParamConverter.MASK_TRIGO_DEG];
        private struct TRIGO_T {
            public int cos;
            public int tan;
        }
    }
}
