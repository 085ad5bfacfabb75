/*
 * Holds named sprite rectangles on one texture and reads or writes them as plain text. Each sprite
 * takes two lines: its name, then "X Y Width Height" separated by spaces. Save writes this format
 * from the dictionary. Load reads it back into both the dictionary and an ordered list, then loads
 * the texture through a ContentManager by asset name.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DalneTor
{
    public class SpriteElement
    {
        public Rectangle rect;
        public string name;
        public SpriteElement() { }
        public SpriteElement(Rectangle rect, string name)
        {
            this.rect = rect;
            this.name = name;
        }
    }
    public class SpriteSheet : IDisposable
    {
        public Dictionary<string, SpriteElement> sprites = new Dictionary<string, SpriteElement>();
        public List<SpriteElement> spriteList = new List<SpriteElement>();
        public Texture2D texture;

        /// <summary>
        /// Reads lines in pairs until end of file. A name with no following rectangle line leaves
        /// ReadLine returning null, so Split throws. A repeated name makes Dictionary.Add throw.
        /// The texture comes from the content pipeline by asset name, not from the file path.
        /// </summary>
        public static SpriteSheet Load(string path, string assetName, ContentManager Content)
        {
            SpriteSheet sheet = new SpriteSheet();
            StreamReader reader = new StreamReader(path);
            string name;
            while ((name = reader.ReadLine()) != null)
            {
                string[] rect = reader.ReadLine().Split(' ');
                SpriteElement element = new SpriteElement(new Rectangle(int.Parse(rect[0]), int.Parse(rect[1]), int.Parse(rect[2]), int.Parse(rect[3])), name);
                sheet.sprites.Add(name, element);
                sheet.spriteList.Add(element);
            }
            reader.Close();
            sheet.texture = Content.Load<Texture2D>(assetName);
            return sheet;
        }

        /// <summary>
        /// Only the dictionary is written; spriteList is ignored. This is why a sheet filled only
        /// through sprites, as WriteOutput does, saves completely.
        /// </summary>
        public void Save(string path)
        {
            StreamWriter writer = new StreamWriter(path);
            foreach (SpriteElement element in sprites.Values)
            {
                writer.WriteLine(element.name.ToString());
                writer.WriteLine(element.rect.X.ToString() + " " + element.rect.Y.ToString() + " " + element.rect.Width.ToString() + " " + element.rect.Height.ToString());
            }
            writer.Close();
        }

        /// <summary>
        /// Sets texture to null after disposing, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (texture != null)
                texture.Dispose();
            texture = null;
        }
    }
}
