/*
 * Rasterises polygon data through the dpparm2 library into a 60 by 34 cell bitmap and packs it,
 * eight cells per byte, into the caller's shapes array. Returns an OK code, or an internal error
 * code on any exception.
 */
using System;

namespace PORTHOS2
{
    public class FopCliWrapper
    {
        public FopCliWrapper()
        {

        }

        public static uint ConvertPolygonsToShape(byte[] shapes, uint poly_Lengths, byte[] poly_XY, uint poly_Fills)
        {
            uint returncode = (uint)DPPMReturnCode.RETURN_OK;
            dpparm2.CDPPMFOPPolygons polygonsObj = null;
            bool[] bitmap = null;
            try
            {
                dpparm2.CDPPMDataPolyBase polyObj = new dpparm2.CDPPMDataPolyBase();
                polyObj.PolyLengths = poly_Lengths;
                polyObj.PolyFills = poly_Fills;
                for (int ipolyXY = 0; ipolyXY < poly_XY.Length; ipolyXY++)
                {
                    polyObj.SetPos(ipolyXY, poly_XY[ipolyXY]);
                }

                bitmap = new bool[PORTHOS2_Constants.FOP_ENCODED_BITMAPSIZE_WIDTH_MAX * PORTHOS2_Constants.FOP_ENCODED_BITMAPSIZE_HEIGHT_MAX];

                polygonsObj = new dpparm2.CDPPMFOPPolygons();

                bitmap = polygonsObj.ConvertPolygonsToShape(polyObj, (uint)PORTHOS2_Constants.FOP_ENCODED_BITMAPSIZE_WIDTH_MAX, (uint)PORTHOS2_Constants.FOP_ENCODED_BITMAPSIZE_HEIGHT_MAX);

                int binShape = 0;
                int icharbit = 0;
                // Byte i takes cells 8i to 8i + 7, with the first cell in the top bit: set, clear,
                // set, then five clear gives 0xA0. shapes.Length × 8 must not exceed the returned
                // bitmap's length.
                for (int ishapes = 0; ishapes < shapes.Length; ishapes++)
                {
                    icharbit = ishapes * 8;
                    for (int ishapebit = 0; ishapebit < 8; ishapebit++)
                    {
                        binShape += Convert.ToByte(bitmap[icharbit + ishapebit]) << (8 - ishapebit - 1);
                    }
                    shapes[ishapes] = (byte)binShape;
                    binShape = 0;
                }
            }
            catch
            {
                returncode = (uint)DPPMReturnCode.RETURN_INTERNAL_ERROR;
            }

            polygonsObj = null;
            bitmap = null;

            return returncode;
        }
    }
}
