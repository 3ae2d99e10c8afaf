/*
 * Plain data record describing a downloadable mod: title, author, numeric id, version,
 * description, preview list, download URL, MD5 text, update stamp and change log, with no behavior
 * of its own.
 */
using Common;
using System;
using System.Collections.Generic;

namespace WpfModBox
{
    public class ModNetInfo
    {
        public string Title
        {
            get;
            set;
        }

        public string Author
        {
            get;
            set;
        }

        public int ModId
        {
            get;
            set;
        }

        public string Version
        {
            get;
            set;
        }

        public string Desc
        {
            get;
            set;
        }

        public List<string> Previews
        {
            get;
            set;
        }

        public string DownloadUrl
        {
            get;
            set;
        }

        public string Md5
        {
            get;
            set;
        }

        /// <summary>
        /// Held as a raw long; nothing here fixes its unit or converts it.
        /// </summary>
        public long UpdateDate
        {
            get;
            set;
        }

        public string ChangeLog
        {
            get;
            set;
        }
    }
}
