// Stand-in for Microsoft's XNA Framework 3.1 (Microsoft.Xna.Framework.Graphics.Texture2D): keeps its pixels in
// memory, decodes bmp, png, jpg and tif through System.Drawing and dds and tga through Pfim, and saves PNG.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Texture2D : IDisposable
    {
        Color[] pixels;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
        {
            Width = width;
            Height = height;
            pixels = new Color[width * height];
        }

        public int Width { get; }
        public int Height { get; }

        public void GetData<T>(T[] data) where T : struct
        {
            Array.Copy(pixels, data, pixels.Length);
        }

        public void SetData<T>(T[] data) where T : struct
        {
            Array.Copy(data, pixels, pixels.Length);
        }

        public static Texture2D FromFile(GraphicsDevice graphicsDevice, string filename)
        {
            string extension = Path.GetExtension(filename).ToLowerInvariant();
            if (extension == ".dds" || extension == ".tga")
            {
                using (Pfim.IImage image = Pfim.Pfim.FromFile(filename))
                {
                    int bytesPerPixel = image.BitsPerPixel / 8;
                    if (bytesPerPixel != 3 && bytesPerPixel != 4)
                        throw new NotSupportedException("Unsupported pixel format " + image.Format);

                    Texture2D decoded = new Texture2D(graphicsDevice, image.Width, image.Height, 1, TextureUsage.AutoGenerateMipMap, SurfaceFormat.Color);
                    for (int y = 0; y < image.Height; y++)
                    {
                        for (int x = 0; x < image.Width; x++)
                        {
                            int i = y * image.Stride + x * bytesPerPixel;
                            byte alpha = bytesPerPixel == 4 ? image.Data[i + 3] : (byte)255;
                            decoded.pixels[x + y * image.Width] = new Color(image.Data[i + 2], image.Data[i + 1], image.Data[i], alpha);
                        }
                    }
                    return decoded;
                }
            }

            using (Bitmap bitmap = new Bitmap(filename))
            {
                Texture2D decoded = new Texture2D(graphicsDevice, bitmap.Width, bitmap.Height, 1, TextureUsage.AutoGenerateMipMap, SurfaceFormat.Color);
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        System.Drawing.Color c = bitmap.GetPixel(x, y);
                        decoded.pixels[x + y * bitmap.Width] = new Color(c.R, c.G, c.B, c.A);
                    }
                }
                return decoded;
            }
        }

        public void Save(string filename, ImageFileFormat format)
        {
            using (Bitmap bitmap = new Bitmap(Width, Height, PixelFormat.Format32bppArgb))
            {
                for (int y = 0; y < Height; y++)
                {
                    for (int x = 0; x < Width; x++)
                    {
                        Color c = pixels[x + y * Width];
                        bitmap.SetPixel(x, y, System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B));
                    }
                }
                bitmap.Save(filename, ImageFormat.Png);
            }
        }

        public void Dispose()
        {
            pixels = null;
        }
    }
}
