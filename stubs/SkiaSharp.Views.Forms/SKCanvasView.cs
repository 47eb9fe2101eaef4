// Stand-in for the SkiaSharp.Views.Forms package (not served here): SKCanvasView paints into an offscreen surface and keeps the picture in Snapshot.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        // The last painted picture (null until the first paint), one pixel a unit.
        public SKImage Snapshot { get; private set; }

        // Paints at once, at the laid-out size, else the requested one; with one side known the
        // view is square (TicketPage binds WidthRequest to Height), with none 300 x 300.
        public void InvalidateSurface()
        {
            int w = Side(Width, WidthRequest), h = Side(Height, HeightRequest);
            if (w <= 0)
                w = h > 0 ? h : 300;
            if (h <= 0)
                h = w;
            var info = new SKImageInfo(w, h, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
                Snapshot = surface.Snapshot();
            }
        }

        static int Side(double laidOut, double requested) =>
            (int)Math.Round(laidOut > 0 ? laidOut : requested > 0 ? requested : 0);

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width > 0 && height > 0)
                InvalidateSurface();
        }
    }
}
