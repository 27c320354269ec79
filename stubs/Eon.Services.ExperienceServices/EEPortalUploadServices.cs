// Stand-in for EEPortalUploadServices, the experience portal's upload service client, which
// can't be had. It calls no server: it keeps, in this process, each content it is given, and
// EEPortalServices.GetContent answers from what it keeps. Holds only the member NordeRia's
// MainWindowViewModel calls.
using System.Collections.Generic;
using System.IO;
using Eon.Services.ExperienceServices.UploadService;

namespace Eon.Services.ExperienceServices
{
    public static class EEPortalUploadServices
    {
        private static readonly Dictionary<int, EonContent> contents = new Dictionary<int, EonContent>();

        /// <summary>
        /// Reads the package to its end and keeps the content under a new ID. When the package's
        /// length is not the FileSize the content declares, nothing is kept, contentId is -1,
        /// packageResult says why and the result is false.
        /// </summary>
        public static bool UploadEonContent(EonContent content, Stream package, out int contentId, out string packageResult)
        {
            MemoryStream received = new MemoryStream();
            package.CopyTo(received);

            if (received.Length != content.FileSize)
            {
                contentId = -1;
                packageResult = "Received " + received.Length + " bytes of " + content.FileSize;
                return false;
            }

            lock (contents)
            {
                contentId = contents.Count + 1;
                contents.Add(contentId, content);
            }
            packageResult = string.Empty;
            return true;
        }

        /// <summary>
        /// The content kept under contentId, or null.
        /// </summary>
        internal static EonContent FindContent(int contentId)
        {
            lock (contents)
            {
                EonContent content;
                contents.TryGetValue(contentId, out content);
                return content;
            }
        }
    }
}
