/*
 * Preview image reference written as path and showFade attributes; both constructors leave
 * ShowFade false, and the second also sets Path.
 */
using System;
using System.Xml.Serialization;

namespace MHW.Mod
{
    public class PreviewImage
    {
        public PreviewImage()
        {
            ShowFade = false;
        }

        public PreviewImage(string path)
            : this()
        {
            Path = path;
        }

        [XmlAttribute("path")]
        public String Path { get; set; }

        [XmlAttribute("showFade")]
        public bool ShowFade { get; set; }
    }
}
