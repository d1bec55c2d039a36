// Stand-in for EasyMobile's Sharing: no share sheet; a blank screen-sized capture, the PNG written, the share logged.
using System.IO;
using UnityEngine;

namespace EasyMobile
{
    public static class Sharing
    {
        public static Texture2D CaptureScreenshot()
        {
            return new Texture2D(Screen.width, Screen.height);
        }

        public static void ShareText(string text, string subject)
        {
            Debug.Log($"Sharing text: \"{text}\" subject: \"{subject}\"");
        }

        public static void ShareURL(string url, string subject)
        {
            Debug.Log($"Sharing URL: {url} subject: \"{subject}\"");
        }

        public static void ShareScreenshot(string filename, string message, string subject)
        {
            var path = Path.Combine(Application.persistentDataPath, filename + ".png");
            Internal.FileUtil.WriteAllBytes(path, CaptureScreenshot().EncodeToPNG());
            Debug.Log($"Sharing image: {path} message: \"{message}\" subject: \"{subject}\"");
        }
    }
}
