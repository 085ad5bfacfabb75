/*
 * Packs a set of chosen image files into one sprite sheet. The user loads images and sets a fill
 * colour, a pixel gap and an output path, then Create Sheet loads every image through a temporary
 * XNA graphics device. Textures are placed widest first, each at the free spot right of or below
 * an earlier sprite that lies nearest the top-left corner, and the canvas grows one pixel at a
 * time until the sprite fits. WriteOutput paints the fill colour, copies each texture's pixels
 * into its rectangle, saves the canvas as a PNG and writes the rectangles through
 * SpriteSheet.Save, after which the device is disposed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DalneTor
{
    public class MainForm : Form
    {
        Button createSheet;
        Button load;
        ListBox spriteList;
        Label alphaColor;
        /// <summary>
        /// Fill colour as eight hex digits in ARGB order. MaxLength caps input at 8 characters, and
        /// createSheet_Click rejects anything shorter or containing a non-hex character.
        /// </summary>
        TextBox alphaText;
        /// <summary>
        /// Path of the text file written by SpriteSheet.Save. The PNG path is derived from it by
        /// replacing ".txt" with ".png".
        /// </summary>
        TextBox outputText;
        Label outDir;
        Button directory;
        Label labelSpacing;
        /// <summary>
        /// Gap in pixels between sprites and before the first one. Its designer range is 0 to 10.
        /// </summary>
        NumericUpDown spacingNum;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.createSheet = new System.Windows.Forms.Button();
            this.load = new System.Windows.Forms.Button();
            this.spriteList = new System.Windows.Forms.ListBox();
            this.alphaColor = new System.Windows.Forms.Label();
            this.alphaText = new System.Windows.Forms.TextBox();
            this.outputText = new System.Windows.Forms.TextBox();
            this.outDir = new System.Windows.Forms.Label();
            this.directory = new System.Windows.Forms.Button();
            this.labelSpacing = new System.Windows.Forms.Label();
            this.spacingNum = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.spacingNum)).BeginInit();
            this.SuspendLayout();
            // 
            // createSheet
            // 
            this.createSheet.Location = new System.Drawing.Point(279, 139);
            this.createSheet.Name = "createSheet";
            this.createSheet.Size = new System.Drawing.Size(89, 23);
            this.createSheet.TabIndex = 0;
            this.createSheet.Text = "Create Sheet";
            this.createSheet.UseVisualStyleBackColor = true;
            this.createSheet.Click += new System.EventHandler(this.createSheet_Click);
            // 
            // load
            // 
            this.load.Location = new System.Drawing.Point(185, 139);
            this.load.Name = "load";
            this.load.Size = new System.Drawing.Size(88, 23);
            this.load.TabIndex = 1;
            this.load.Text = "Load Sprites";
            this.load.UseVisualStyleBackColor = true;
            this.load.Click += new System.EventHandler(this.load_Click);
            // 
            // spriteList
            // 
            this.spriteList.FormattingEnabled = true;
            this.spriteList.Location = new System.Drawing.Point(13, 13);
            this.spriteList.Name = "spriteList";
            this.spriteList.Size = new System.Drawing.Size(539, 121);
            this.spriteList.TabIndex = 2;
            // 
            // alphaColor
            // 
            this.alphaColor.AutoSize = true;
            this.alphaColor.Location = new System.Drawing.Point(12, 145);
            this.alphaColor.Name = "alphaColor";
            this.alphaColor.Size = new System.Drawing.Size(61, 13);
            this.alphaColor.TabIndex = 3;
            this.alphaColor.Text = "Alpha Color";
            // 
            // alphaText
            // 
            this.alphaText.Location = new System.Drawing.Point(79, 142);
            this.alphaText.MaxLength = 8;
            this.alphaText.Name = "alphaText";
            this.alphaText.Size = new System.Drawing.Size(56, 20);
            this.alphaText.TabIndex = 4;
            this.alphaText.Text = "00000000";
            this.alphaText.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // outputText
            // 
            this.outputText.Location = new System.Drawing.Point(101, 168);
            this.outputText.Name = "outputText";
            this.outputText.Size = new System.Drawing.Size(451, 20);
            this.outputText.TabIndex = 5;
            // 
            // outDir
            // 
            this.outDir.AutoSize = true;
            this.outDir.Location = new System.Drawing.Point(11, 171);
            this.outDir.Name = "outDir";
            this.outDir.Size = new System.Drawing.Size(84, 13);
            this.outDir.TabIndex = 6;
            this.outDir.Text = "Output Directory";
            // 
            // directory
            // 
            this.directory.Location = new System.Drawing.Point(374, 139);
            this.directory.Name = "directory";
            this.directory.Size = new System.Drawing.Size(75, 23);
            this.directory.TabIndex = 7;
            this.directory.Text = "Directory ...";
            this.directory.UseVisualStyleBackColor = true;
            this.directory.Click += new System.EventHandler(this.directory_Click);
            // 
            // labelSpacing
            // 
            this.labelSpacing.AutoSize = true;
            this.labelSpacing.Location = new System.Drawing.Point(13, 195);
            this.labelSpacing.Name = "labelSpacing";
            this.labelSpacing.Size = new System.Drawing.Size(46, 13);
            this.labelSpacing.TabIndex = 8;
            this.labelSpacing.Text = "Spacing";
            // 
            // spacingNum
            // 
            this.spacingNum.Location = new System.Drawing.Point(66, 195);
            this.spacingNum.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.spacingNum.Name = "spacingNum";
            this.spacingNum.Size = new System.Drawing.Size(120, 20);
            this.spacingNum.TabIndex = 9;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(564, 220);
            this.Controls.Add(this.spacingNum);
            this.Controls.Add(this.labelSpacing);
            this.Controls.Add(this.directory);
            this.Controls.Add(this.outDir);
            this.Controls.Add(this.outputText);
            this.Controls.Add(this.alphaText);
            this.Controls.Add(this.alphaColor);
            this.Controls.Add(this.spriteList);
            this.Controls.Add(this.load);
            this.Controls.Add(this.createSheet);
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "DALTETEC Sprite Sheeter";
            ((System.ComponentModel.ISupportInitialize)(this.spacingNum)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        System.ComponentModel.IContainer components = null;

        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaces the list with the picked files, and cancelling the dialog keeps the current
        /// list. Full paths are stored, and createSheet_Click later casts each item back to string.
        /// </summary>
        void load_Click(object sender, EventArgs e)
        {
            OpenFileDialog fd = new OpenFileDialog();

            fd.AddExtension = true;
            fd.CheckFileExists = true;
            fd.DefaultExt = "dds";
            fd.InitialDirectory = Directory.GetCurrentDirectory();
            fd.Multiselect = true;
            fd.Filter = "Image Files |*.bmp;*.dds;*.png;*.jpg;*.tga;*.tif;*.tiff|All Files|*.*";
            fd.RestoreDirectory = false;
            if (fd.ShowDialog() == DialogResult.OK)
            {
                spriteList.Items.Clear();
                spriteList.Items.AddRange(fd.FileNames);
            }
        }

        /// <summary>
        /// Validates the input, loads every listed image, packs the images onto a growing canvas
        /// and hands the layout to WriteOutput. Each failing check shows a message and returns
        /// before any device is created.
        /// </summary>
        private void createSheet_Click(object sender, System.EventArgs e)
        {
            int spacing = 0;
            if (!int.TryParse(spacingNum.Value.ToString(), out spacing))
            {
                MessageBox.Show("Image Spacing is invalid");
                return;
            }

            if (spriteList.Items.Count == 0)
            {
                MessageBox.Show("No Images Selected");
                return;
            }

            if (alphaText.Text.Length != 8)
            {
                MessageBox.Show("Invalid Fill Color, must be in Hex: ARGB (FF00FF00) is Green");
                return;
            }

            // Upper-casing lets lower-case hex digits pass the switch below.
            alphaText.Text = alphaText.Text.ToUpper();
            for (int i = 0; i < 8; i++)
            {
                switch (alphaText.Text[i])
                {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                    case 'A':
                    case 'B':
                    case 'C':
                    case 'D':
                    case 'E':
                    case 'F':
                        break;
                    default:
                        MessageBox.Show("Invalid Fill Color, must be in Hex: ARGB (FF00FF00) is Green");
                        return;
                }
            }

            // Create XNA Graphics device
            GraphicsDevice graphicsDevice = CreateXNAGraphicsDevice();

            // Load all the images and remember their names
            List<Texture2D> textures = new List<Texture2D>();
            List<string> names = new List<string>();
            bool bFoundError = false;
            // textures and names stay index-aligned so that the packing loop can remove the same
            // index from both.
            for (int i = 0; i < spriteList.Items.Count; i++)
            {
                string item = (string)spriteList.Items[i];
                Texture2D tex;

                try
                {
                    tex = Texture2D.FromFile(graphicsDevice, item);
                    textures.Add(tex);
                    names.Add(Path.GetFileNameWithoutExtension(item));
                }
                catch (Exception ex)
                {
                    bFoundError = true;
                    MessageBox.Show("Unable to load image: " + item + " - " + ex.Message);
                    // The first unreadable file stops loading. No sheet is written, but the device
                    // is still disposed below.
                    break;
                }
            }

            if (bFoundError == false)
            {
                // The canvas starts at 64 by 64 and only ever grows.
                int currentWidth = 64;
                int currentHeight = 64;
                List<OutputRectangle> outputRects = new List<OutputRectangle>();

                // Now begin sorting
                while (textures.Count > 0)
                {
                    // Take the biggest texture
                    int max = -1;
                    int maxIndex = -1;
                    // Picks the widest remaining texture. The strict comparison keeps the earliest
                    // one on ties, so packing order is by descending width, not by height or area.
                    for (int i = 0; i < textures.Count; i++)
                    {
                        Texture2D tex = textures[i];
                        if (tex.Width > max)
                        {
                            max = tex.Width;
                            maxIndex = i;
                        }
                    }
                    if (maxIndex == -1 || max == -1)
                        break;

                    // Take the biggest rect
                    Texture2D biggest = textures[maxIndex];
                    textures.RemoveAt(maxIndex);
                    string name = names[maxIndex];
                    names.RemoveAt(maxIndex);

                    // Add it and grow the output image until it fits
                    if (outputRects.Count == 0)
                    {
                        // Take the rectangle and add spacing
                        outputRects.Add(new OutputRectangle(new Rectangle(spacing, spacing, biggest.Width, biggest.Height), biggest, name));

                        // Grows the canvas one pixel at a time until the first sprite plus the gap
                        // fits. For example, a 100-wide sprite with spacing 2 widens the 64 canvas
                        // to 102, while sprites no larger than 64 minus the gap leave it
                        // unchanged.
                        while (biggest.Width + spacing > currentWidth)
                            currentWidth++;
                        while (biggest.Height + spacing > currentHeight)
                            currentHeight++;
                    }
                    else
                    {
                        // Goal: Don't take more space vertically or horizontally from the existing area if we can avoid it
                        // Always try to grab the closest free spot to the world origin

                        // Copy the texture to both 'down' and 'right' from the existing texture
                        // Don't allow the copied texture to intersect into any other existing texture
                        // Pick the one closest to the 'world origin', assuming the image fits in our current rect.
                        bool bNeedToAdd = true;
                        // Each pass tries every placed rectangle as an anchor. If no candidate
                        // fits, the canvas grows by one pixel in both directions and the search
                        // repeats, so a large sprite may take many passes.
                        while (bNeedToAdd)
                        {
                            bool bFoundHome = false;

                            Rectangle closest = new Rectangle();
                            bool bCloseFound = false;
                            for (int k = 0; k < outputRects.Count; k++)
                            {
                                OutputRectangle existing = outputRects[k];
                                // Candidate to the right of the anchor, top-aligned and separated
                                // by the gap. It is accepted only if it plus one gap stays inside
                                // the canvas and it overlaps no other placed rectangle.
                                Rectangle newRect = new Rectangle(existing.rect.Right + spacing, existing.rect.Top, biggest.Width, biggest.Height);
                                bool intersectsFreeSpace = false;
                                if (newRect.Right + spacing <= currentWidth && newRect.Bottom + spacing <= currentHeight)
                                {
                                    for (int q = 0; q < outputRects.Count; q++)
                                    {
                                        // The anchor itself is skipped because the candidate
                                        // starts past its edge plus the gap.
                                        if (q == k)
                                            continue; // Ignore

                                        OutputRectangle compare = outputRects[q];
                                        if (compare.rect.Intersects(newRect))
                                        {
                                            // It intersections into other free space, can't use it
                                            intersectsFreeSpace = true;
                                            break;
                                        }
                                    }

                                    if (intersectsFreeSpace == false)
                                    {
                                        // Ranks candidates by the distance of their top-left
                                        // corner from the origin; swapping X and Y leaves the
                                        // length unchanged. With the strict comparison, the first
                                        // candidate found wins ties. For example, after a 32x32
                                        // sprite at (0,0) with no gap, the right spot (32,0) beats
                                        // the equally distant spot (0,32).
                                        if (bCloseFound == false || new Vector2(newRect.Top, newRect.Left).Length() < new Vector2(closest.Top, closest.Left).Length())
                                        {
                                            closest = newRect;
                                            bCloseFound = true;
                                        }
                                    }
                                }

                                // Resets the flag so the below-candidate counts as rejected unless
                                // it passes the canvas check.
                                intersectsFreeSpace = true;
                                // Candidate below the anchor, left-aligned. It goes through the
                                // same fit, overlap and distance tests as the right-hand
                                // candidate.
                                newRect = new Rectangle(existing.rect.Left, existing.rect.Bottom + spacing, biggest.Width, biggest.Height);
                                if (newRect.Right + spacing <= currentWidth && newRect.Bottom + spacing <= currentHeight)
                                {
                                    intersectsFreeSpace = false;
                                    for (int q = 0; q < outputRects.Count; q++)
                                    {
                                        if (q == k)
                                            continue; // Ignore
                                        OutputRectangle compare = outputRects[q];
                                        if (compare.rect.Intersects(newRect))
                                        {
                                            intersectsFreeSpace = true;
                                            break;
                                        }
                                    }

                                    if (intersectsFreeSpace == false)
                                    {
                                        if (bCloseFound == false || new Vector2(newRect.Top, newRect.Left).Length() < new Vector2(closest.Top, closest.Left).Length())
                                        {
                                            closest = newRect;
                                            bCloseFound = true;
                                        }
                                    }
                                }
                            }

                            if (bCloseFound)
                            {
                                outputRects.Add(new OutputRectangle(closest, biggest, name));
                                bFoundHome = true;
                            }
                            if (bFoundHome == false)
                            {
                                // No spot fit, so the canvas widens and heightens together and the
                                // whole candidate search reruns for the same texture.
                                currentWidth++;
                                currentHeight++;
                            }
                            else
                            {
                                bNeedToAdd = false;
                            }
                        }
                    }
                }

                // Save results
                WriteOutput(graphicsDevice, currentWidth, currentHeight, outputRects);
            }

            // Free up our graphics device
            graphicsDevice.Dispose();
        }

        /// <summary>
        /// Builds the sheet image in four steps. It fills every pixel with the fill colour, copies
        /// each sprite's pixels into its rectangle, saves the result as PNG, then writes the
        /// rectangle list.
        /// </summary>
        private void WriteOutput(GraphicsDevice graphicsDevice, int currentWidth, int currentHeight, List<OutputRectangle> outputRects)
        {
            Texture2D outputTexture = new Texture2D(graphicsDevice, currentWidth, currentHeight, 1, TextureUsage.AutoGenerateMipMap, SurfaceFormat.Color);
            // The text is ARGB but the Color constructor takes r, g, b, a, so the first two digits
            // (alpha) are passed last. For example, "FF00FF00" gives opaque green.
            Color alphaColor = new Color(byte.Parse(alphaText.Text.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
                                        byte.Parse(alphaText.Text.Substring(4, 2), System.Globalization.NumberStyles.HexNumber),
                                        byte.Parse(alphaText.Text.Substring(6, 2), System.Globalization.NumberStyles.HexNumber),
                                        byte.Parse(alphaText.Text.Substring(0, 2), System.Globalization.NumberStyles.HexNumber));
            // Row-major buffer in which pixel (x, y) lives at x + y * currentWidth.
            Color[] allData = new Color[currentWidth * currentHeight];
            for (int i = 0; i < currentWidth * currentHeight; i++)
                allData[i] = alphaColor;

            for (int i = 0; i < outputRects.Count; i++)
            {
                OutputRectangle output = outputRects[i];
                Color[] data = new Color[output.texture.Width * output.texture.Height];
                output.texture.GetData<Color>(data);
                for (int x = 0; x < output.rect.Width; x++)
                {
                    for (int y = 0; y < output.rect.Height; y++)
                    {
                        // Maps sprite pixel (x, y) to a canvas index. For example, a sprite at (2,
                        // 2) on a 102-wide canvas puts its first pixel at 2 + 2*102 = 206. Source
                        // rows step by texture width, which equals rect width because each rect is
                        // built from its texture's size.
                        allData[output.rect.Left + x + (output.rect.Top + y) * currentWidth] = data[x + (y * output.texture.Width)];
                    }
                }
            }

            outputTexture.SetData<Color>(allData);

            try
            {
                // The PNG path is the chosen path with ".txt" replaced by ".png". If saving
                // throws, the message is shown and the text file below is still attempted.
                outputTexture.Save(outputText.Text.Replace(".txt", ".png"), ImageFileFormat.Png);
                outputTexture.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to save texture file: " + ex.Message);
            }

            SpriteSheet sheet = new SpriteSheet();
            sheet.texture = outputTexture;
            for (int i = 0; i < outputRects.Count; i++)
            {
                OutputRectangle output = outputRects[i];
                // Keys are file names without extension. Two images with the same base name from
                // different folders make Dictionary.Add throw here.
                sheet.sprites.Add(output.name, new SpriteElement(output.rect, output.name));
            }

            try
            {
                // Writes the name-and-rectangle text format that SpriteSheet.Load reads back.
                sheet.Save(outputText.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to save txt file: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates a hardware device tied to this form's window handle. createSheet_Click uses it
        /// only to load textures and compose the sheet, and disposes it at the end.
        /// </summary>
        private GraphicsDevice CreateXNAGraphicsDevice()
        {
            PresentationParameters pp = new PresentationParameters();

            pp.BackBufferHeight = 512;
            pp.BackBufferWidth = 512;
            pp.BackBufferFormat = SurfaceFormat.Color;
            pp.BackBufferCount = 1;

            pp.DeviceWindowHandle = Handle;

            pp.EnableAutoDepthStencil = true;
            pp.AutoDepthStencilFormat = DepthFormat.Unknown;
            pp.IsFullScreen = false;

            pp.MultiSampleType = MultiSampleType.None;
            pp.PresentationInterval = PresentInterval.Immediate;
            pp.PresentOptions = PresentOptions.None;

            pp.SwapEffect = SwapEffect.Discard;

            return new GraphicsDevice(GraphicsAdapter.DefaultAdapter, DeviceType.Hardware, Handle, new PresentationParameters());
        }

        /// <summary>
        /// Chooses the output text file. CheckFileExists is false, so a new name can be typed, and
        /// the chosen path also decides the PNG name.
        /// </summary>
        private void directory_Click(object sender, EventArgs e)
        {
            OpenFileDialog fd = new OpenFileDialog();

            fd.AddExtension = true;
            fd.CheckFileExists = false;
            fd.DefaultExt = "xml";
            fd.InitialDirectory = Directory.GetCurrentDirectory();
            fd.Multiselect = false;
            fd.Filter = "TXT Files (*.txt)|*.txt";
            fd.RestoreDirectory = false;
            if (fd.ShowDialog() == DialogResult.OK)
            {
                outputText.Text = fd.FileName;
            }
        }

        /// <summary>
        /// Pairs a placed rectangle with its texture and sprite name during packing. The rect size
        /// always equals the texture size.
        /// </summary>
        struct OutputRectangle
        {
            public Rectangle rect;
            public Texture2D texture;
            public string name;

            public OutputRectangle(Rectangle rect, Texture2D tex, string name)
            {
                this.rect = rect;
                this.texture = tex;
                this.name = name;
            }
        }
    }
}
