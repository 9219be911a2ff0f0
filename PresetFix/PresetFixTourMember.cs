/*
 * Holds one stop of a preset tour, with setters that normalize incoming values and record, through
 * IsRound and DoChangeMoveSpeed, whether a given value needed changing.
 */
using System;

namespace Selnevel.AdminTool.PresetFix
{
    /// <summary>
    /// The PresetFix information of a tour member. 
    /// </summary>
    public class PresetFixTourMember
    {
        private int pauseTime;
        private byte moveSpeed;

        public PresetFixTourMember()
        {
            this.PresetName = String.Empty;
            this.PresetNumber = -1;
            this.IsRound = false;
            this.DoChangeMoveSpeed = false;
        }
        public string PresetName { get; set; }
        public int PresetNumber { get; set; }
        public bool IsRound { get; private set; }
        public int PauseTime
        {
            get
            {
                return pauseTime;
            }
            set
            {
                // Out-of-range values are clamped to 1 to 120 and flagged: 0 becomes 1 and 200
                // becomes 120, and both set IsRound, which nothing here resets to false.
                if (1 > value || 120 < value)
                {
                    IsRound = true;
                }
                value = Math.Min(value, 120);
                value = Math.Max(value, 1);
                pauseTime = value;
            }
        }
        public bool DoChangeMoveSpeed { get; private set; }
        public byte MoveSpeed
        {
            get
            {
                return moveSpeed;
            }
            set
            {
                // Any nonzero speed sets DoChangeMoveSpeed, and a later zero does not clear it.
                if (0 != value)
                {
                    this.DoChangeMoveSpeed = true;
                }
                moveSpeed = 0;
            }
        }
    }
}
