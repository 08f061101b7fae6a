/*
 * Loads, rotates, fits, layers and encodes photos with WPF imaging. ProcessImage decodes a file
 * into a TransformedBitmap and fits it with AspectResize. It then stacks the photo with an
 * optional watermark image, overlay and text in a Grid laid out by hand, and renders that Grid to
 * a JPEG. GetThumbnail and the BitmapFrame extensions work on decoded frames directly, scaling in
 * pixel space with the DPI taken into account, and SaveBitmapFrame writes the JPEG. AspectResize
 * is the one sizing rule that every resizing path shares.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace PhotoLib {
    public static class ImageHelper {
        /// <summary>
        /// Renders an element at its current ActualWidth and ActualHeight, truncated to whole
        /// pixels, at 96 DPI and writes it as JPEG. The element must already be laid out so those
        /// sizes are set. FileMode.Create replaces any existing file.
        /// </summary>
        public static void SaveVisual(string path, FrameworkElement img, int quality) {
            using (var fs = new FileStream(path, FileMode.Create)) {
                var rtb = new RenderTargetBitmap((int)img.ActualWidth, (int)img.ActualHeight, 96, 96, PixelFormats.Default);
                rtb.Render(img);
                var encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(rtb));
                // QualityLevel for JpegBitmapEncoder is on a 1 to 100 scale.
                encoder.QualityLevel = quality;
                encoder.Save(fs);
            }
        }

        /// <summary>
        /// Encodes an already decoded frame as a single-frame JPEG at the given quality,
        /// overwriting path; GetThumbnail uses it to write thumbnails.
        /// </summary>
        public static void SaveBitmapFrame(string path, BitmapFrame img, int quality) {
            using (var fs = new FileStream(path, FileMode.Create)) {
                var encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(img);
                encoder.QualityLevel = quality;
                encoder.Save(fs);
            }
        }

        public static void ProcessImage(string inPath, string outPath, int maxX, int maxY, int rotation, int quality, Effect effect, string watermarkPath) {
            // TransformedBitmap accepts only quarter-turn rotations, so any other angle drops to
            // 0; for example 45 becomes 0 while 270 is kept.
            if (rotation % 90 != 0) rotation = 0;
            var source = new TransformedBitmap();
            var bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri(inPath, UriKind.RelativeOrAbsolute);
            bi.EndInit();
            source.BeginInit();
            source.Source = bi;
            var rot_tx = new RotateTransform(rotation);
            source.Transform = rot_tx;
            source.EndInit();
            // Width and Height are read after the rotation, so a 90 or 270 turn has already
            // swapped them; a 4000x3000 photo turned 90 gives 3000x4000 before fitting.
            var w = (int)source.Width;
            var h = (int)source.Height;
            AspectResize(ref w, ref h, maxX, maxY);
            // The Grid stacks its children in insertion order, so the photo is the bottom layer
            // and the watermark, filled to the same size, is drawn over it.
            var grid = new Grid();
            var srcImg = new Image {
                Width = w,
                Height = h,
                Stretch = Stretch.Fill,
                Source = source,
                Effect = effect,
            };
            grid.Children.Add(srcImg);
            if (File.Exists(watermarkPath)) {
                var image = new Image {
                    Width = w,
                    Height = h,
                    Stretch = Stretch.Fill,
                };
                var wm = new BitmapImage();
                wm.BeginInit();
                wm.UriSource = new Uri(Path.GetFullPath(watermarkPath));
                // Decoding the watermark at the output width avoids holding a full-size copy; its
                // height follows its own aspect ratio until Stretch.Fill stretches it to h.
                wm.DecodePixelWidth = w;
                wm.EndInit();
                image.Source = wm;
                grid.Children.Add(image);
            }
            // The Grid is not in any window, so Measure and Arrange are what give its children a
            // size; without them RenderTargetBitmap would render an empty layout.
            grid.Measure(new Size(w, h));
            grid.Arrange(new Rect(0, 0, w, h));
            using (var fs = new FileStream(outPath, FileMode.Create)) {
                var img = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Default);
                img.Render(grid);
                var encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(img));
                encoder.QualityLevel = quality;
                encoder.Save(fs);
            }
            // Clearing the sources after the JPEG is written drops the references from the
            // temporary Image and TransformedBitmap to the decoded photo.
            srcImg.Source = null;
            source.Source = null;
        }

        /// <summary>
        /// Same pipeline as the overload above, with up to three layers over the photo: a watermark
        /// image file, then an overlay element, then a text watermark. The photo itself gets no
        /// effect in this path.
        /// </summary>
        public static void ProcessImage(string inPath, string outPath, string watermarkText, int maxX, int maxY, int rotation, int quality, string effect, FrameworkElement overlay = null, string watermarkPath = null) {
            if (rotation % 90 != 0) rotation = 0;
            var source = new TransformedBitmap();
            var bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri(inPath, UriKind.RelativeOrAbsolute);
            bi.EndInit();
            source.BeginInit();
            source.Source = bi;
            var rot_tx = new RotateTransform(rotation);
            source.Transform = rot_tx;
            source.EndInit();
            var w = (int)source.Width;
            var h = (int)source.Height;
            AspectResize(ref w, ref h, maxX, maxY);
            var grid = new Grid();
            var srcImg = new Image {
                Width = w,
                Height = h,
                Stretch = Stretch.Fill,
                Source = source,
                Effect = null,
            };
            grid.Children.Add(srcImg);
            // The blank-path check comes first, so a null or blank watermarkPath simply skips this
            // layer.
            if (!string.IsNullOrWhiteSpace(watermarkPath) && File.Exists(watermarkPath)) {
                var image = new Image {
                    Width = w,
                    Height = h,
                    Stretch = Stretch.Fill,
                };
                var wm = new BitmapImage();
                wm.BeginInit();
                wm.UriSource = new Uri(Path.GetFullPath(watermarkPath));
                wm.DecodePixelWidth = w;
                wm.EndInit();
                image.Source = wm;
                grid.Children.Add(image);
            }
            if (overlay != null) {
                // The Viewbox scales the overlay uniformly to fit the w by h cell, whatever size
                // the overlay was built at. The overlay becomes the Viewbox's child, so an element
                // that already has a parent cannot be passed here.
                var vb = new Viewbox();
                vb.Child = overlay;
                grid.Children.Add(vb);
            }
            if (!string.IsNullOrWhiteSpace(watermarkText)) {
                // Text is drawn half transparent and turned 35 degrees about its centre. The white
                // shadow, offset by half a unit with no blur, keeps it readable on both dark and
                // light areas.
                var textblock = new TextBlock {
                    Text = watermarkText,
                    Foreground = Brushes.Black,
                    Opacity = .5,
                    RenderTransform = new RotateTransform {
                        Angle = 35
                    },
                    RenderTransformOrigin = new Point(.5, .5),
                    Effect = new System.Windows.Media.Effects.DropShadowEffect {
                        BlurRadius = 0,
                        Color = Colors.White,
                        ShadowDepth = .5
                    }
                };
                // A 20-unit margin keeps the text off the edges; the Viewbox then grows or shrinks
                // the text to fill what is left.
                var vb = new Viewbox();
                vb.Margin = new Thickness(20);
                vb.Child = textblock;
                grid.Children.Add(vb);
            }
            grid.Measure(new Size(w, h));
            grid.Arrange(new Rect(0, 0, w, h));
            using (var fs = new FileStream(outPath, FileMode.Create)) {
                var img = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Default);
                img.Render(grid);
                var encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(img));
                encoder.QualityLevel = quality;
                encoder.Save(fs);
            }
            srcImg.Source = null;
            source.Source = null;
        }

        /// <summary>
        /// Returns newFile unchanged when it already exists or when createThumbs is false, without
        /// checking that a thumbnail is there in the latter case. Otherwise it writes a JPEG
        /// thumbnail at quality 87 and returns its path. If anything throws, it returns an empty
        /// string.
        /// </summary>
        public static string GetThumbnail(string fileName, string newFile, int maxX, int maxY, int rotation, bool createThumbs, bool ignoreRotation, string thumbNamePrefix = "") {
            try {
                string thumbFile = newFile;
                if (File.Exists(thumbFile) || !createThumbs)
                    return thumbFile;
                else {
                    //read photo into a byte array to create a new memory stream so that the preview image will not be locked
                    byte[] photoBytes = File.ReadAllBytes(fileName);
                    using (var ms = new MemoryStream(photoBytes)) {
                        // Only the first frame is used, and the stream is read inside the using
                        // block, before it is disposed.
                        var bf = BitmapDecoder.Create(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None).Frames[0];

                        //calculate desired resolution
                        int thumbWidth = (int)bf.Width;
                        int thumbHeight = (int)bf.Height;

                        AspectResize(ref thumbWidth, ref thumbHeight, maxX, maxY);

                        // Width and Height are in 96-DPI units while the ScaleTransform acts on
                        // pixels, hence the 96/Dpi term. A 3000-pixel-wide photo at 300 DPI has
                        // Width 960; fitting to 200 gives 200/960*96/300, about 0.0667, and 3000
                        // times that is 200 pixels.
                        double factorX = thumbWidth / bf.Width * (96 / bf.DpiX);
                        double factorY = thumbHeight / bf.Height * (96 / bf.DpiY);
                        var tg = new TransformGroup();
                        tg.Children.Add(new ScaleTransform(factorX, factorY));
                        // Rotation is applied after scaling and only for quarter turns other than
                        // a full turn, because TransformedBitmap rejects other angles;
                        // ignoreRotation suppresses it entirely.
                        if (!ignoreRotation && rotation % 360 != 0 && rotation % 90 == 0) {
                            tg.Children.Add(new RotateTransform(rotation));
                        }
                        var bfRotatedSmall = new TransformedBitmap(bf, tg);
                        SaveBitmapFrame(thumbFile, BitmapFrame.Create(bfRotatedSmall), 87);
                    }
                    return thumbFile;
                }
            } catch (Exception ex) {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Loads the whole file into memory and freezes the bitmap, which makes it usable from
        /// threads other than the one that built it. Returns null when reading or decoding fails.
        /// </summary>
        public static ImageSource GetThumbnailClone(string fileName, int maxX, int maxY) {
            BitmapImage src = null;
            try {
                byte[] photoBytes = File.ReadAllBytes(fileName);
                var ms = new MemoryStream(photoBytes);
                src = new BitmapImage();
                src.BeginInit();
                src.StreamSource = ms;
                src.EndInit();
                src.Freeze();
            } catch (Exception ex) {
                System.Diagnostics.Debug.WriteLine("Exception cloning " + fileName + " in GetThumbnailClone: " + ex.Message);
                src = null;
            }
            return src;
        }

        /// <summary>
        /// Fits sizeX by sizeY into maxX by maxY keeping the aspect ratio, scaling up as well as
        /// down, and writes the result back through the ref parameters. A zero side cannot be
        /// scaled, so the box itself is returned.
        /// </summary>
        public static void AspectResize(ref int sizeX, ref int sizeY, int maxX, int maxY) {
            if (sizeX == 0 || sizeY == 0) {
                sizeX = maxX;
                sizeY = maxY;
                return;
            }
            double newX;
            double newY;
            //scale to maxX
            if (sizeX > sizeY) {
                newX = maxX;
                newY = sizeY * (newX / sizeX);
                if (newY > maxY) {
                    newY = maxY;
                    newX = sizeX * (newY / sizeY);
                }
            } else { //scale to maxY
                // Portrait: 3000x4000 into 800x600 sets Y to 600 and X to 3000*600/4000 = 450,
                // within 800.
                newY = maxY;
                newX = sizeX * (newY / sizeY);
                if (newX > maxX) {
                    newX = maxX;
                    newY = sizeY * (newX / sizeX);
                }
            }
            // A very thin image could round one side below a pixel, so each side is kept at least
            // 1 before truncation to int.
            if (newX < 1) newX = 1;
            if (newY < 1) newY = 1;
            sizeX = (int)newX;
            sizeY = (int)newY;
        }

        /// <summary>
        /// Uses a canvas the size of the photo in 96-DPI units.
        /// </summary>
        public static BitmapFrame Draw(this BitmapFrame photo, params System.Windows.Media.Drawing[] drawings) {
            return Draw(photo, (int)photo.Width, (int)photo.Height, drawings);
        }

        /// <summary>
        /// Composes the drawings in order into one DrawingGroup and renders them into a width by
        /// height bitmap at 96 DPI. Each drawing keeps its own coordinates, so anything outside
        /// that area is cut off.
        /// </summary>
        public static BitmapFrame Draw(this BitmapFrame photo, int width, int height, params System.Windows.Media.Drawing[] drawings) {
            var dg = new DrawingGroup();
            // The scaling mode is set on the group so bitmaps inside ImageDrawings are resampled
            // in high quality when drawn at another size.
            RenderOptions.SetBitmapScalingMode(dg, BitmapScalingMode.HighQuality);
            foreach (var drawing in drawings) {
                dg.Children.Add(drawing);
            }

            var dv = new DrawingVisual();
            using (var dc = dv.RenderOpen()) {
                dc.DrawDrawing(dg);
            }

            var target = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
            target.Render(dv);
            var targetFrame = BitmapFrame.Create(target);
            return targetFrame;
        }

        public static BitmapFrame ReadBitmapFrame(MemoryStream photoStream) {
            // With BitmapCacheOption.None the frame keeps reading from photoStream, so the caller
            // must keep the stream open for as long as the frame is used.
            var decoder = BitmapDecoder.Create(photoStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
            return decoder.Frames[0];
        }

        public static BitmapFrame Resize(this BitmapFrame photo, int width, int height, double offsetX, double offsetY) {
            // Same pixel-space scale rule as GetThumbnail, with offsetX and offsetY as the centre
            // of the scaling. At 96 DPI a 1000-unit-wide photo resized to 250 gets a factor of
            // 0.25.
            var transBitmap = new TransformedBitmap(photo, new ScaleTransform(width / photo.Width * 96 / photo.DpiX, height / photo.Height * 96 / photo.DpiY, offsetX, offsetY));
            return BitmapFrame.Create(transBitmap);
        }

        public static BitmapFrame Resize(this BitmapFrame photo, int width, int height) {
            return Resize(photo, width, height, 0, 0);
        }

        /// <summary>
        /// PNG is lossless, so the bytes keep the frame's pixels exactly, unlike the JPEG writers
        /// above.
        /// </summary>
        public static Byte[] ToByteArray(this BitmapFrame targetFrame) {
            Byte[] data = null;
            using (MemoryStream memStream = new MemoryStream()) {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(targetFrame);
                //Save image to the Memory stream
                encoder.Save(memStream);
                data = memStream.ToArray();

            }
            return data;
        }
    }
}
