// Stands in for the SkiaSharp.Views.Forms package, which no registry here serves.
// It paints for real: each paint gets a raster surface of the view's size in whole pixels.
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

        /// <summary>Paints now on a new surface of the view's size; nothing while it is under 1x1.</summary>
        public void InvalidateSurface()
        {
            double width = Math.Floor(Width);
            double height = Math.Floor(Height);
            if (!(width >= 1) || !(height >= 1))
            {
                return;
            }
            SKImageInfo info = new SKImageInfo((int)width, (int)height);
            using (SKSurface surface = SKSurface.Create(info))
            {
                if (surface != null)
                {
                    OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                }
            }
        }

        /// <summary>Raises PaintSurface. Subclasses draw first and then call this.</summary>
        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }
}
