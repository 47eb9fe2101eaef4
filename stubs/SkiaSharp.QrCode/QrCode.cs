// Stand-in for the SkiaSharp.QrCode package (not served here): ZXing.Net encodes the QR code, its modules are drawn on an SKCanvas.
using System.Collections;
using System.Collections.Generic;
using ZXing.QrCode.Internal;

namespace SkiaSharp.QrCode
{
    public enum ECCLevel { L, M, Q, H }

    public class QRCodeData
    {
        // Rows of dark (true) and light modules, the quiet zone of 4 modules included.
        public List<BitArray> ModuleMatrix { get; } = new List<BitArray>();
    }

    public class QRCodeGenerator
    {
        const int QuietZone = 4;

        public QRCodeData CreateQrCode(string plainText, ECCLevel eccLevel)
        {
            var level = eccLevel == ECCLevel.L ? ErrorCorrectionLevel.L
                : eccLevel == ECCLevel.M ? ErrorCorrectionLevel.M
                : eccLevel == ECCLevel.Q ? ErrorCorrectionLevel.Q : ErrorCorrectionLevel.H;
            var matrix = Encoder.encode(plainText, level).Matrix;
            int n = matrix.Width + 2 * QuietZone;
            var data = new QRCodeData();
            for (int y = 0; y < n; y++)
            {
                var row = new BitArray(n);
                for (int x = 0; x < n; x++)
                {
                    int mx = x - QuietZone, my = y - QuietZone;
                    row[x] = mx >= 0 && my >= 0 && mx < matrix.Width && my < matrix.Height && matrix[mx, my] == 1;
                }
                data.ModuleMatrix.Add(row);
            }
            return data;
        }
    }

    public static class SKCanvasExtensions
    {
        // Clears the canvas to clearColor and fills each dark module with codeColor, the code
        // stretched over width x height.
        public static void Render(this SKCanvas canvas, QRCodeData data, int width, int height, SKColor clearColor, SKColor codeColor)
        {
            canvas.Clear(clearColor);
            int n = data.ModuleMatrix.Count;
            float w = (float)width / n, h = (float)height / n;
            using (var paint = new SKPaint { Color = codeColor, Style = SKPaintStyle.Fill })
                for (int y = 0; y < n; y++)
                    for (int x = 0; x < n; x++)
                        if (data.ModuleMatrix[y][x])
                            canvas.DrawRect(SKRect.Create(x * w, y * h, w, h), paint);
        }
    }
}
