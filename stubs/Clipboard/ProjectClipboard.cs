// Stand-in for the host application's project clipboard
// (torneTec.SystemDesk.Entities.Projects.Clipboard). It holds the library's own IBaseElement, so
// it can't live in the stand-in assembly that the library references: the library project
// compiles this file.
using System;
using System.Collections.Generic;
using torneTec.SystemDesk.Entities.EntityFoundation;

namespace torneTec.SystemDesk.Entities.Projects.Clipboard
{
    public static class ProjectClipboard
    {
        private static readonly Dictionary<Guid, IBaseElement> clipboardData = new Dictionary<Guid, IBaseElement>();

        /// <summary>
        /// The copied elements by id.
        /// </summary>
        public static IDictionary<Guid, IBaseElement> ClipboardData
        {
            get { return clipboardData; }
        }

        /// <summary>
        /// A copy of the copied elements by id, so that a paste can't change the clipboard.
        /// </summary>
        public static IDictionary<Guid, IBaseElement> GetClipboardDataForPaste()
        {
            return new Dictionary<Guid, IBaseElement>(clipboardData);
        }
    }
}
