// Stand-in for Microsoft's XNA Framework 3.1 (Microsoft.Xna.Framework.Content.ContentManager): in place of the
// content pipeline, an asset is read from the image <rootDirectory>/<assetName>.png.
using System;
using System.IO;

using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        string rootDirectory;

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            this.rootDirectory = rootDirectory;
        }

        public T Load<T>(string assetName)
        {
            return (T)(object)Texture2D.FromFile(null, Path.Combine(rootDirectory, assetName + ".png"));
        }
    }
}
