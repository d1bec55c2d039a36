// Stand-in for EasyMobile.Internal.FileUtil.
using System.IO;

namespace EasyMobile.Internal
{
    public static class FileUtil
    {
        public static void WriteAllBytes(string path, byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
        }
    }
}
