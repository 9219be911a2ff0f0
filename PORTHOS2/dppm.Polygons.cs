namespace dpparm2
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A polygon in block coordinates: PolyLengths vertices, given by SetPos as the bytes x0, y0, x1, y1, ...
    /// A vertex stands on the corners of the blocks (0..width, 0..height), as the FOP bitmap's blocks.
    /// </summary>
    public class CDPPMDataPolyBase
    {
        /// <summary>
        /// The vertex bytes
        /// </summary>
        private readonly List<byte> pos = new List<byte>();

        /// <summary>
        /// Gets or sets the number of vertices
        /// </summary>
        public uint PolyLengths { get; set; }

        /// <summary>
        /// Gets or sets whether the polygon is filled (non-zero) or only its outline is drawn (zero)
        /// </summary>
        public uint PolyFills { get; set; }

        /// <summary>
        /// Sets byte index of the vertex list
        /// </summary>
        /// <param name="index">byte index: 2n is x of vertex n, 2n+1 its y</param>
        /// <param name="value">block coordinate</param>
        public void SetPos(int index, byte value)
        {
            while (this.pos.Count <= index)
            {
                this.pos.Add(0);
            }

            this.pos[index] = value;
        }

        /// <summary>
        /// Gets the coordinate at a byte index
        /// </summary>
        /// <param name="index">byte index</param>
        /// <returns>block coordinate</returns>
        internal double GetPos(int index)
        {
            return this.pos[index];
        }
    }

    /// <summary>
    /// Converts polygons to the FOP block shape
    /// </summary>
    public class CDPPMFOPPolygons
    {
        /// <summary>
        /// Rasterises the polygon into width x height blocks, row-major (y * width + x); true = in the polygon.
        /// A filled polygon holds the blocks whose centre is inside it; an outline holds the blocks its edges cross.
        /// </summary>
        /// <param name="poly">the polygon</param>
        /// <param name="width">blocks a row</param>
        /// <param name="height">rows</param>
        /// <returns>the shape</returns>
        public bool[] ConvertPolygonsToShape(CDPPMDataPolyBase poly, uint width, uint height)
        {
            // Blocks are row-major at y * width + x and start false, so a polygon with no vertices
            // gives an all-false shape.
            bool[] shape = new bool[width * height];
            int count = (int)poly.PolyLengths;
            for (int y = 0; y < height; y++)
            {
                // Exactly one pass writes: this fill pass runs only when PolyFills is non-zero,
                // and the outline pass below only when it is zero.
                for (int x = 0; x < width && poly.PolyFills != 0; x++)
                {
                    bool inside = false;
                    // Even-odd crossing test at the block centre. j trails i, so each edge (j, i)
                    // is tested once, including the closing edge from the last vertex back to the
                    // first.
                    for (int i = 0, j = count - 1; i < count; j = i++)
                    {
                        double xi = poly.GetPos(2 * i), yi = poly.GetPos(2 * i + 1), xj = poly.GetPos(2 * j), yj = poly.GetPos(2 * j + 1);
                        // An edge counts only when its ends lie on opposite sides of the centre
                        // row, so horizontal edges are skipped and yj - yi is never zero here. For
                        // example, with the square (0,0) (2,0) (2,2) (0,2), the centre (1.5, 1.5)
                        // of block (1,1) crosses one edge, so that block is inside.
                        if ((yi > y + 0.5) != (yj > y + 0.5) && x + 0.5 < xi + (y + 0.5 - yi) * (xj - xi) / (yj - yi))
                        {
                            inside = !inside;
                        }
                    }

                    shape[y * width + x] = inside;
                }
            }

            for (int i = 0, j = count - 1; i < count && poly.PolyFills == 0; j = i++)
            {
                double xi = poly.GetPos(2 * i), yi = poly.GetPos(2 * i + 1), xj = poly.GetPos(2 * j), yj = poly.GetPos(2 * j + 1);
                // Four samples per block along the longer extent, plus one. For example, the edge
                // (0,0) to (3,1) takes 13 steps and so 14 points, a quarter block apart.
                int steps = (int)(4 * Math.Max(Math.Abs(xj - xi), Math.Abs(yj - yi))) + 1;
                for (int s = 0; s <= steps; s++)
                {
                    // A vertex on the far corner (x = width) would index past the row, so it is
                    // clamped to the last block. Coordinates are bytes and never negative.
                    int x = (int)Math.Min(xi + (xj - xi) * s / steps, width - 1);
                    int y = (int)Math.Min(yi + (yj - yi) * s / steps, height - 1);
                    shape[y * width + x] = true;
                }
            }

            return shape;
        }
    }
}
