// Replaces ZXing's Unity BarcodeWriter: ZXing.Net encodes, the renderer turns the matrix into Color32 pixels.
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter()
        {
            Renderer = new Color32Renderer();
        }
    }

    public class Color32Renderer : IBarcodeRenderer<Color32[]>
    {
        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content)
        {
            return Render(matrix, format, content, null);
        }

        // Rows bottom-up, as Texture2D.SetPixels32 takes them.
        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            // Black on white is fixed and options is ignored; ZXing's Color32Renderer uses its
            // Foreground and Background colours.
            var black = new Color32(0, 0, 0, 255);
            var white = new Color32(255, 255, 255, 255);
            var pixels = new Color32[matrix.Width * matrix.Height];
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    pixels[y * matrix.Width + x] = matrix[x, matrix.Height - 1 - y] ? black : white;
            return pixels;
        }
    }
}
