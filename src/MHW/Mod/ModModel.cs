/*
 * Pairs a WpfModBox.ModType with source and destination model strings.
 */
using System;

namespace MHW.Mod
{
    public class ModModel {
        public WpfModBox.ModType Type { get; set; }
        public string srcModel { get; set; }
        public string dstModel { get; set; }
    }
}
