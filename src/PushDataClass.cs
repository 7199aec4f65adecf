/*
 * Carries one pending record from getData through attachFiles to the posting code: identifiers,
 * procedure name, URL, method name, headers, paired ~-separated attachment names with their
 * folder, and the attachment list.
 */
using System.Collections;

namespace MelraBex
{
    public class PushDataClass
    {
        public int id { get; set; }
        public string siteurl { get; set; }
        public string spname { get; set; }
        public string cafid { get; set; }
        public string transid { get; set; }

        public string attachedFileNames { get; set; }
        public string wsFileName { get; set; }

        public string serviceMethod { get; set; }

        public string headers { get; set; }

        public ArrayList attachedFiles { get; set; }

        public string recid { get; set; }
        public string filePath { get; set; }
    }
}
