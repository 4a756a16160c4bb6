using System.Collections.Generic;

namespace MovieMaker.Communication
{
    /// <summary>The hardware encoders that the engine reports.</summary>
    public class HwaccelAbility : List<HwaccelInfo>
    {
    }

    public class HwaccelInfo
    {
        public bool IsEnable { get; set; }

        /// <summary>The software encoder that this one speeds up.</summary>
        public string DecoderName { get; set; }

        /// <summary>The hardware encoder.</summary>
        public string Name { get; set; }
    }
}
