using System;
using System.Drawing;
using System.IO;
using System.Linq;

using Microsoft.Xna.Framework.Content;
using Xunit;

namespace DalneTor.Tests
{
    public class SpriteSheetTests
    {
        [Fact]
        public void LoadReadsBackWhatSaveWrote()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            SpriteSheet saved = new SpriteSheet();
            saved.sprites.Add("hero", new SpriteElement(new Microsoft.Xna.Framework.Rectangle(0, 0, 40, 24), "hero"));
            saved.sprites.Add("coin", new SpriteElement(new Microsoft.Xna.Framework.Rectangle(40, 3, 8, 32), "coin"));
            saved.sprites.Add("wall", new SpriteElement(new Microsoft.Xna.Framework.Rectangle(2, 24, 32, 16), "wall"));
            saved.Save(Path.Combine(dir, "sheet.txt"));
            using (Bitmap png = new Bitmap(50, 40))
                png.Save(Path.Combine(dir, "sheet.png"));

            SpriteSheet loaded = SpriteSheet.Load(Path.Combine(dir, "sheet.txt"), "sheet", new ContentManager(null, dir));

            var expected = saved.sprites.Values.Select(e => new { e.name, e.rect });
            Assert.Equal(expected, loaded.spriteList.Select(e => new { e.name, e.rect }));
            Assert.Equal(expected.Select(e => e.name), loaded.sprites.Keys);
            Assert.Equal(loaded.spriteList, loaded.sprites.Values);
            Assert.Equal(50, loaded.texture.Width);
            Assert.Equal(40, loaded.texture.Height);
            loaded.Dispose();
            Assert.Null(loaded.texture);
            Directory.Delete(dir, true);
        }
    }
}
