// Stand-in for Microsoft's XNA Framework 3.1 (Microsoft.Xna.Framework.Graphics): a plain stand-in for the
// device and renderer that lets src/ run; it draws nothing. Only the members that src/ calls.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SurfaceFormat { Color }
    public enum TextureUsage { AutoGenerateMipMap }
    public enum DepthFormat { Unknown }
    public enum MultiSampleType { None }
    public enum PresentInterval { Immediate }
    public enum PresentOptions { None }
    public enum SwapEffect { Discard }
    public enum DeviceType { Hardware }
    public enum ImageFileFormat { Png }

    public class PresentationParameters
    {
        public int BackBufferHeight { get; set; }
        public int BackBufferWidth { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public int BackBufferCount { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; }
        public bool IsFullScreen { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public PresentInterval PresentationInterval { get; set; }
        public PresentOptions PresentOptions { get; set; }
        public SwapEffect SwapEffect { get; set; }
    }

    public class GraphicsAdapter
    {
        public static GraphicsAdapter DefaultAdapter { get; } = new GraphicsAdapter();
    }

    public class GraphicsDevice : IDisposable
    {
        public GraphicsDevice(GraphicsAdapter adapter, DeviceType deviceType, IntPtr renderWindowHandle, PresentationParameters presentationParameters)
        {
        }

        public void Dispose()
        {
        }
    }
}
