using System;
using System.IO;
using System.Text;

namespace ALibrary.Code
{
    class SLink
    {
        private const int HasLinkTargetIDList = 0x1;
        private const int HasLinkInfo = 0x2;
        private const int VolumeIDAndLocalBasePath = 0x1;

        /// <summary>
        /// Target path of a Windows .lnk file, read from the file itself (Shell Link binary format):
        /// the LinkInfo's LocalBasePath followed by its CommonPathSuffix. "" when the link holds no
        /// local path.
        /// </summary>
        public static string ResolveShortcut(string linkFile)
        {
            byte[] data = File.ReadAllBytes(linkFile);
            int flags = BitConverter.ToInt32(data, 0x14);
            // The header is 0x4C bytes long; the target ID list, when present, follows it.
            int pos = BitConverter.ToInt32(data, 0);
            if ((flags & HasLinkTargetIDList) != 0)
                pos += 2 + BitConverter.ToUInt16(data, pos);
            if ((flags & HasLinkInfo) == 0)
                return "";
            int linkInfoFlags = BitConverter.ToInt32(data, pos + 8);
            if ((linkInfoFlags & VolumeIDAndLocalBasePath) == 0)
                return "";
            int localBasePath = BitConverter.ToInt32(data, pos + 16);
            int commonPathSuffix = BitConverter.ToInt32(data, pos + 24);
            return ReadString(data, pos + localBasePath) + ReadString(data, pos + commonPathSuffix);
        }

        // A NUL-terminated string in the system code page.
        private static string ReadString(byte[] data, int start)
        {
            int end = Array.IndexOf(data, (byte)0, start);
            return Encoding.Default.GetString(data, start, end - start);
        }
    }
}
