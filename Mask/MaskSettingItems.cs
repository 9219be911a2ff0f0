using System;
using Selnevel.Common.Tools;

namespace Selnevel.AdminTool.Mask
{
    /// <summary>
    /// The camera's admin setting items of the privacy masks, and the values that set them
    /// </summary>
    public static class MaskSettingItems
    {
        /// <summary>
        /// Number of masks
        /// </summary>
        public const int MASK_COUNT = 8;

        /// <summary>
        /// Item of the mask colour (one colour index for all masks)
        /// </summary>
        public const string COLOR_ITEM = "ma01";

        /// <summary>
        /// Items of the masks, one CSV value of 8 masks each: applied (1/0); mask pan, tilt, width, height
        /// in degrees; pan, tilt, zoom of the camera in degrees when the mask was made (empty: no mask)
        /// </summary>
        public static readonly string[] MASK_ITEMS = { "ma10", "ma12", "ma13", "ma14", "ma15", "ma17", "ma18", "ma19" };

        /// <summary>
        /// Makes the items and values that set the colour and the masks on the camera. The degrees of each
        /// mask are computed by MaskParamConverter from its frame (pixels on 960x540) and camera position.
        /// </summary>
        /// <param name="masks">the masks (null or empty: no mask)</param>
        /// <param name="colorType">the mask colour</param>
        /// <param name="isMode">image stabiliser mode of the camera (MaskInfo.ISMode)</param>
        /// <param name="items">the items to set</param>
        /// <param name="values">the values of the items</param>
        /// <returns>the number of the first mask whose frame can't be converted to degrees, or -1</returns>
        public static int GetSetValues(MaskInfo[] masks, MaskInfo.ColorType colorType, int isMode, out string[] items, out string[] values)
        {
            // Slot 0 holds the colour item and slots 1 to 8 hold the mask items in MASK_ITEMS
            // order, so both arrays have MASK_ITEMS.Length + 1 entries.
            items = new string[MASK_ITEMS.Length + 1];
            values = new string[MASK_ITEMS.Length + 1];
            items[0] = COLOR_ITEM;
            values[0] = ((int)colorType).ToString();
            // Indexed [item][mask]: each item collects one value per mask and is later joined into
            // one CSV string.
            string[][] maskValues = new string[MASK_ITEMS.Length][];
            for (int item = 0; item < MASK_ITEMS.Length; item++)
            {
                items[item + 1] = MASK_ITEMS[item];
                maskValues[item] = new string[MASK_COUNT];
            }

            for (int mask = 0; mask < MASK_COUNT; mask++)
            {
                // A null or short array leaves the remaining masks empty. Masks past MASK_COUNT
                // are ignored.
                MaskInfo info = (masks != null && mask < masks.Length) ? masks[mask] : null;
                if (info == null || info.IsEmpty)
                {
                    // No mask: not applied, position 0, no camera position
                    string[] empty = { "0", "0", "0", "0", "0", "", "", "" };
                    for (int item = 0; item < MASK_ITEMS.Length; item++)
                    {
                        maskValues[item][mask] = empty[item];
                    }
                    continue;
                }

                // A new converter for each mask, so no camera or frame state carries over from the
                // previous mask.
                MaskParamConverter converter = new MaskParamConverter();
                converter.SetCamParam(info.Pan, info.Tilt, info.Zoom);
                converter.SetIS(isMode);
                if (!converter.SetMaskParamPixels(info.Left, info.Top, info.Width, info.Height) || !converter.ConvertPixelsToDeg())
                {
                    // Returns at the first failing mask. Values from index 1 on are then left
                    // null.
                    return mask;
                }
                // Entry i goes to item i + 1. The values are in hundredths of a degree, e.g. 1234
                // is written from 12.34.
                int[] degrees = { converter.GetMaskPan(), converter.GetMaskTilt(), converter.GetMaskWangle(), converter.GetMaskHangle(), info.Pan, info.Tilt, info.Zoom };
                maskValues[0][mask] = info.IsApply ? "1" : "0";
                for (int item = 1; item < MASK_ITEMS.Length; item++)
                {
                    maskValues[item][mask] = DoubleForVBAdminTools.ConvertString(degrees[item - 1] / 100.0, true);
                }
            }

            for (int item = 0; item < MASK_ITEMS.Length; item++)
            {
                values[item + 1] = string.Join(",", maskValues[item]);
            }
            return -1;
        }
    }
}
