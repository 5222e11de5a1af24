/*
 * Caches one image index per lower-cased file extension. The icon for a new extension goes into
 * both image lists, so the returned index can be used with either list. The first file seen with
 * an extension decides that extension's icon; later files only get the cached index back.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace meltaVia
{
    /// <summary>Keeps one icon per kind of file (its extension) in a small and a large image list.</summary>
    public class IconListManager
    {
        private readonly Dictionary<string, int> _extensionList = new Dictionary<string, int>();
        private readonly ImageList _smallImageList;
        private readonly ImageList _largeImageList;

        public IconListManager(ImageList smallImageList, ImageList largeImageList)
        {
            _smallImageList = smallImageList;
            _largeImageList = largeImageList;
        }

        public int AddFileIcon(string filePath)
        {
            // Lower-casing lets ".TXT" and ".txt" share one entry, and every file without an
            // extension shares the entry for the empty string.
            string extension = Path.GetExtension(filePath).ToLower();
            int index;
            if (_extensionList.TryGetValue(extension, out index))
            {
                return index;
            }
            Icon icon;
            // A file whose icon can't be read falls back to the Windows logo icon, and that
            // fallback is then cached for the whole extension.
            try
            {
                icon = Icon.ExtractAssociatedIcon(filePath);
            }
            catch
            {
                icon = SystemIcons.WinLogo;
            }
            // The index is the small list's count, which matches the large list only while both
            // lists start equal and are filled only here.
            index = _smallImageList.Images.Count;
            _smallImageList.Images.Add(icon);
            _largeImageList.Images.Add(icon);
            _extensionList.Add(extension, index);
            return index;
        }
    }
}
