/*
 * Helpers for WPF FlowDocuments. They copy content through a XamlPackage stream and convert a
 * document to and from streams, XAML strings and RTF. They also walk the top-level blocks to
 * count, fetch, export or shrink embedded Image elements. The walks look only at top-level
 * Paragraph inlines and BlockUIContainer children, so images inside lists, tables or sections are
 * not reached. Export writes each image as a PNG, named by its DataContext string or a SHA-1 of
 * its pixels, then points the Image at that file. Downsizing replaces oversized images with frozen
 * WriteableBitmaps. RTF conversion reaches PresentationFramework's internal XamlRtfConverter
 * through reflection.
 */
namespace _selmeTro.Common.Wpf.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Xml;
    using selmeTro.Common.Library.Utility;

    /// <summary>
    /// FlowDocumentを操作するユーティリティクラスです。
    /// </summary>
    public static class FlowDocumentUtility
    {
        #region コピーしたいとき

        /// <summary>
        /// FlowDocumentをコピーメソッドです
        /// </summary>
        /// <param name="fromDocument">コピー元</param>
        /// <param name="toDocument">コピー先</param>
        public static void CopyFlowDocument(FlowDocument fromDocument, FlowDocument toDocument)
        {
            // A TextRange over the whole content; saving it serializes text, formatting and
            // embedded images.
            TextRange source = new TextRange(fromDocument.ContentStart, fromDocument.ContentEnd);
            using (var stream = new MemoryStream())
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                XamlWriter.Save(source, stream);
                sw.Stop();

                sw.Reset();
                sw.Start();
                // XamlPackage is the format that carries images along with the markup.
                source.Save(stream, DataFormats.XamlPackage);
                sw.Stop();

                sw.Reset();
                sw.Start();

                TextRange dest = new TextRange(toDocument.ContentStart, toDocument.ContentEnd);
                dest.Load(stream, DataFormats.XamlPackage);

                sw.Stop();
            }
        }
        #endregion

        /// <summary>
        /// FlowDocument から内部画像付きのMemoryStreamを取得します。
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static MemoryStream GetFlowDocumentStream(FlowDocument document)
        {
            // Same serialization as CopyFlowDocument, without the timing or loading.
            TextRange source = new TextRange(document.ContentStart, document.ContentEnd);
            var stream = new MemoryStream();
            XamlWriter.Save(source, stream);
            source.Save(stream, DataFormats.XamlPackage);

            // Not disposed here; the caller owns the returned stream.
            return stream;
        }

        /// <summary>
        ///  MemoryStream から FlowDocumentを取得する
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static FlowDocument GetFlowDocument(Stream stream)
        {
            FlowDocument doc = new FlowDocument();
            TextRange load = new TextRange(doc.ContentStart, doc.ContentEnd);
            // Parses the stream as XamlPackage from its current position into the empty document.
            load.Load(stream, DataFormats.XamlPackage);
            // 5 left and right, 0 top and bottom, replacing the default FlowDocument page padding.
            doc.PagePadding = new Thickness(5, 0, 5, 0);
            return doc;
        }

        /// <summary>
        /// FlowDocument から Xml形式の文字列を取得します
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static string GetXamlString(FlowDocument document)
        {
            XmlDocument xmlDocument = new XmlDocument();
            // Parsing the XamlWriter output into an XmlDocument and reading OuterXml returns the
            // markup re-serialized by the XML DOM; malformed output would throw XmlException here.
            xmlDocument.LoadXml(XamlWriter.Save(document));
            return xmlDocument.OuterXml;
        }

        #region 画像
        /// <summary>
        /// ドキュメントに含まれている画像をファイル出力します
        /// </summary>
        /// <param name="flowDocument">画像が含まれているドキュメント</param>
        /// <param name="savepath">ファイル出力先パス</param>
        /// <param name="savefiles">出力した画像ファイルパス（共通認識のパス形式）</param>
        public static void OutputFlowDocumentImage(FlowDocument flowDocument, string savepath, List<string> savefiles)
        {
            // For each image found, the private overload writes a file and appends its path.
            // savefiles therefore grows in document order and can hold the same path twice when
            // images share a name or identical pixels.
            foreach (Block block in flowDocument.Blocks) {
                //Paragraphオブジェクトの場合
                if (block is Paragraph) {
                    foreach (Inline inline in ((Paragraph)block).Inlines) {
                        Type type = inline.GetType();
                        // Exact type comparisons mean subclasses of InlineUIContainer or Image are
                        // not matched.
                        if (type == typeof(Run)) {
                            continue;
                        }
                        else if (type == typeof(InlineUIContainer)) {
                            InlineUIContainer container = (InlineUIContainer)inline;
                            if (container.Child != null && container.Child.GetType() == typeof(Image)) {
                                OutputFlowDocumentImage(container.Child, savepath, savefiles);
                            }
                        }
                    }
                }
                //BlockUIContainerオジェクトの場合
                else if (block is BlockUIContainer) {
                    // A BlockUIContainer holding an Image is exported the same way as an inline
                    // one.
                    UIElement container = ((BlockUIContainer)block).Child;
                    Type type = container.GetType();
                    if (type == typeof(Image)) {
                        OutputFlowDocumentImage(container, savepath, savefiles);
                    }
                }
            }
        }

        /// <summary>
        /// フローデュキュメント以下のImageを出力処理を行います
        /// </summary>
        /// <param name="child"></param>
        /// <param name="savepath"></param>
        /// <param name="savefiles"></param>
        private static void OutputFlowDocumentImage(UIElement child, string savepath, List<string> savefiles)
        {
            // Precondition: the Image source must be a BitmapSource; another ImageSource such as a
            // DrawingImage fails this cast with InvalidCastException.
            Image imageObj = (Image)child;
            BitmapSource bitmapSource = (BitmapSource)imageObj.Source;
            // The file is written before the source is repointed, so it exists when a new
            // BitmapImage reads it.
            string filepath = SaveImageFromDocument(bitmapSource, savepath, (Image)child);
            // The path is recorded whether the file was just written or already existed.
            savefiles.Add(filepath);
            // Only BitmapImage and WriteableBitmap sources are repointed at the file; other
            // BitmapSource types are written out but keep their in-memory source.
            if (bitmapSource is BitmapImage) {
                // A frozen BitmapImage cannot be changed, so an unfrozen clone gets the file URI
                // and replaces the Image source.
                if (((BitmapImage)bitmapSource).IsFrozen) {
                    BitmapImage dummyBitmap = ((BitmapImage)bitmapSource).Clone();
                    dummyBitmap.UriSource = new Uri(filepath, UriKind.Absolute);
                    if (dummyBitmap.CanFreeze) {
                        dummyBitmap.Freeze();
                    }
                    imageObj.Source = dummyBitmap;
                }
                else {
                    ((BitmapImage)bitmapSource).UriSource = new Uri(filepath, UriKind.Absolute);
                }
            }
            else if (bitmapSource is WriteableBitmap) {
                // A WriteableBitmap has no URI, so a BitmapImage loaded from the saved file
                // replaces it. OnLoad reads the whole file during EndInit, so the file is not held
                // open afterwards.
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.UriSource = new Uri(filepath, UriKind.Absolute);
                bmp.EndInit();
                if (bmp.CanFreeze) {
                    bmp.Freeze();
                }
                imageObj.Source = bmp;
            }
        }

        #region 新規
        /// <summary>
        /// フローデュキュメントを解析しRTFを抽出する
        /// </summary>
        /// <param name="xaml"></param>
        /// <returns></returns>
        public static string ConvertXaml2Rtf(string xaml)
        {
            string result = null;

            // アセンブリ情報
            Assembly asm = Assembly.GetAssembly(typeof(FrameworkElement));

            // XamlRtfConverterクラス取得
            Type targetType = asm.GetType("System.Windows.Documents.XamlRtfConverter");
            // Passing true allows Activator to use the type's non-public constructor.
            object obj = Activator.CreateInstance(targetType, true);
            // XamlRtfConverterはnon-publicメソッドのため、BindingFlags.Instance + BindingFlags.NonPublic を指定する
            MethodInfo method = targetType.GetMethod("ConvertXamlToRtf", BindingFlags.Instance | BindingFlags.NonPublic);
            // The XAML string is the only argument. Exceptions thrown inside the converter arrive
            // wrapped in TargetInvocationException.
            result = (string)method.Invoke(obj, new object[] { xaml });

            return result;
        }

        /// <summary>
        /// RTFからXamlへの変換
        /// </summary>
        /// <param name="rtf"></param>
        /// <returns></returns>
        public static string ConvertRtf2Xaml(string rtf)
        {
            string result = null;

            // アセンブリ情報
            Assembly asm = Assembly.GetAssembly(typeof(FrameworkElement));

            // XamlRtfConverterクラス取得
            Type targetType = asm.GetType("System.Windows.Documents.XamlRtfConverter");
            object obj = Activator.CreateInstance(targetType, true);
            // XamlRtfConverterはnon-publicメソッドのため、BindingFlags.Instance + BindingFlags.NonPublic を指定する
            MethodInfo method = targetType.GetMethod("ConvertRtfToXaml", BindingFlags.Instance | BindingFlags.NonPublic);
            // Same reflection path as ConvertXaml2Rtf, calling ConvertRtfToXaml instead.
            result = (string)method.Invoke(obj, new object[] { rtf });

            return result;
        }

        /// <summary>
        /// 画像MavBitmap⇒画像ファイルへ書き出し
        /// </summary>
        /// <param name="bitmapSource">イメージ対象</param>
        /// <param name="savepath">保存先ディレクトリパス</param>
        /// <returns>保存したファイルパス</returns>
        private static string SaveImageFromDocument(BitmapSource bitmapSource, string savepath, Image image)
        {
            string imgFilepath;
            // The Image's DataContext doubles as a file-name store. A string names the file; null
            // or any other type falls through to the hash branch.
            string filename = image.DataContext as string;     // データコンテキストから画像ファイル名を取得
            if (Directory.Exists(savepath) == false) {
                FileUtility.CreateDirectory(savepath);          // ディレクトリが無ければ作成
            }

            if (filename != null) {
                // Example: DataContext "logo" and savepath "out" give "out\logo.png". An existing
                // file with that name is reused without comparing its content.
                imgFilepath = Path.Combine(savepath, filename + ".png");
                if (!File.Exists(imgFilepath)) {
                    ImageUtility.WriteTransformedBitmapToFile<PngBitmapEncoder>(bitmapSource, imgFilepath);
                }
            }
            else {
                // Hashing the pixel bytes gives identical images the same file name, so each
                // distinct image is written once.
                string hash = GetHashCodeFromBitmapSource(bitmapSource);

                // 出力処理
                imgFilepath = Path.ChangeExtension(Path.Combine(savepath, hash), ".png");
                if (!File.Exists(imgFilepath)) {
                    ImageUtility.WriteTransformedBitmapToFile<PngBitmapEncoder>(bitmapSource, imgFilepath);

                    // ファイルに書き込みを行ったため、書き込んだファイルよりハッシュ値を計算】
                    BitmapSource readBitmapSource = GetBitmapSourceFromPng(imgFilepath);
                    string hashAfterWrite = GetHashCodeFromBitmapSource(readBitmapSource);
                    // ファイル出力後のハッシュ値と異なっていた場合はファイルのリネームを行う
                    if (hash != hashAfterWrite) {
                        string hashResetedPath = Path.ChangeExtension(Path.Combine(savepath, hashAfterWrite), ".png");
                        if (!File.Exists(hashResetedPath)) {
                            // The file is copied rather than moved, so both hash names stay on
                            // disk; the path returned is the post-write one.
                            FileUtility.CopyFile(imgFilepath, hashResetedPath, true);
                        }
                        imgFilepath = hashResetedPath;  // ファイルパスを変更
                        hash = hashAfterWrite;      // ハッシュ値を入れ替え
                    }
                }
                // Storing the hash in DataContext sends the next export of this Image down the
                // named branch, where the existing file is reused.
                image.DataContext = hash;         // ハッシュ値をデータコンテキストに入れる                
            }
            return imgFilepath;
        }

        /// <summary>
        /// pngファイルからBitmapSourceへ変換処理を行います
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static BitmapSource GetBitmapSourceFromPng(string filepath)
        {

            try {
                // Reading all bytes first means the file is released immediately, so it can be
                // copied or replaced while the returned bitmap keeps its data.
                MemoryStream memoryStream = new MemoryStream(File.ReadAllBytes(filepath));
                // A decode failure, such as an unrecognised format, arrives as
                // NotSupportedException, which the next handler turns into an OutOfMemoryException
                // with a fixed message.
                BitmapSource result = BitmapFrame.Create(memoryStream);
                return result;
            }
            catch (NotSupportedException) {
                // メモりーストリーム生成時にストリームがロックされている場合があったので、個別処理を⾏います。
                throw new System.OutOfMemoryException("FlowDocumentUtility.GetBitmapSourceFromPng()でNotSupportedExceptionが発生しました。");
            }
            catch (Exception e) {
                throw e;
            }
        }

        /// <summary>
        /// BitmapSourceからハッシュコードを生成します
        /// </summary>
        /// <param name="bimapSource"></param>
        /// <returns></returns>
        public static string GetHashCodeFromBitmapSource(BitmapSource bimapSource)
        {
            // The hash covers whatever byte layout ImageUtility.GetImageByteArray produces for the
            // bitmap.
            byte[] imageBuffer = ImageUtility.GetImageByteArray(bimapSource);

            string hash = GetHashCodeFromBytes(imageBuffer);
            return hash;
        }

        /// <summary>
        /// バイト配列からハッシュコードを生成する
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string GetHashCodeFromBytes(byte[] bytes)
        {
            SHA1 sha1 = new SHA1Managed();
            byte[] hashbyte = sha1.ComputeHash(bytes);
            // SHA-1 yields 20 bytes. BitConverter.ToString gives "AB-01-…", which is lowercased
            // and stripped of dashes into 40 hex characters; e.g. bytes {0xAB, 0x01} become
            // "AB-01", then "ab01".
            return BitConverter.ToString(hashbyte).ToLower().Replace("-", string.Empty);
        }
        #endregion
        #endregion

        #region ダウンサイジング

        /// <summary>
        /// ドキュメント中の画像をダウンサイジングを行います
        /// </summary>
        /// <param name="flowDocument"></param>
        /// <param name="upperLimit"></param>
        public static void DownSizedImage(FlowDocument flowDocument, Size upperLimit)
        {
            // Same top-level traversal as OutputFlowDocumentImage. Each Image found goes to the
            // private overload, which may replace its Source.
            foreach (Block block in flowDocument.Blocks) {
                // Paragraphオブジェクトの場合
                if (block is Paragraph) {
                    foreach (Inline inline in ((Paragraph)block).Inlines) {
                        Type type = inline.GetType();
                        if (type == typeof(Run)) {
                            continue;
                        }
                        else if (type == typeof(InlineUIContainer)) {
                            InlineUIContainer container = (InlineUIContainer)inline;
                            if (container.Child != null && container.Child.GetType() == typeof(Image)) {
                                Image image = (Image)container.Child;
                                DownSizedImage(image, upperLimit);
                            }
                        }
                    }
                }
                // BlockUIContainerオブジェクトの場合
                else if (block is BlockUIContainer) {
                    UIElement container = ((BlockUIContainer)block).Child;
                    Type type = container.GetType();
                    if (type == typeof(Image)) {
                        Image image = (Image)container;
                        DownSizedImage(image, upperLimit);
                    }
                }
            }
        }
        #endregion

        #region 画像数取得
        /// <summary>
        /// FlowDocument中の画像数取得
        /// </summary>
        /// <param name="flowDocument"></param>
        /// <returns></returns>
        public static int ImageCount(FlowDocument flowDocument)
        {
            // Example: one paragraph with two inline images plus one BlockUIContainer image
            // returns 3. Inline containers with a null child are not counted.
            int imageCount = 0;
            foreach (Block block in flowDocument.Blocks) {
                // Paragraphオブジェクトの場合
                if (block is Paragraph) {
                    foreach (Inline inline in ((Paragraph)block).Inlines) {
                        Type type = inline.GetType();
                        if (type == typeof(InlineUIContainer)) {
                            InlineUIContainer container = (InlineUIContainer)inline;
                            if (container.Child != null && container.Child.GetType() == typeof(Image)) {
                                imageCount++;
                            }
                        }
                    }
                }
                // BlockUIContainerオブジェクトの場合
                else if (block is BlockUIContainer) {
                    UIElement container = ((BlockUIContainer)block).Child;
                    Type type = container.GetType();
                    if (type == typeof(Image)) {
                        imageCount++;
                    }
                }
            }
            return imageCount;
        }
        #endregion
        #region 先頭の画像取得
        /// <summary>
        /// FlowDocumentないの最初に⾒つけた画像を取得
        /// </summary>
        /// <param name="flowDocument"></param>
        /// <returns></returns>
        public static BitmapImage GetFirstFindImage(FlowDocument flowDocument)
        {
            // Returns at the first Image in document order. If that image's source is not a
            // BitmapImage, the result is null and later images are not examined.
            foreach (Block block in flowDocument.Blocks) {
                // Paragraphオブジェクトの場合
                if (block is Paragraph) {
                    foreach (Inline inline in ((Paragraph)block).Inlines) {
                        Type type = inline.GetType();
                        if (type == typeof(InlineUIContainer)) {
                            InlineUIContainer container = (InlineUIContainer)inline;
                            if (container.Child.GetType() == typeof(Image)) {
                                Image image = container.Child as Image;
                                BitmapImage bitmapImage = image.Source as BitmapImage;
                                return bitmapImage;
                            }
                        }
                    }
                }
                // BlockUIContainerオブジェクトの場合
                else if (block is BlockUIContainer) {
                    UIElement container = ((BlockUIContainer)block).Child;
                    // An empty BlockUIContainer is skipped and the search continues.
                    if (container != null) {
                        Type type = container.GetType();
                        if (type == typeof(Image)) {
                            Image image = container as Image;
                            BitmapImage bitmapImage = image.Source as BitmapImage;
                            return bitmapImage;
                        }
                    }
                }
            }
            // No top-level image anywhere in the document.
            return null;
        }
        #endregion
        #region ドキュメント内のテキストを取得
        /// <summary>
        /// FlowDocumentからActiveTextを取得します。
        /// </summary>
        /// <param name="flowDocument"></param>
        /// <returns></returns>
        public static string GetFlowDocumentText(FlowDocument flowDocument)
        {
            // The Text property gives plain text only; formatting and images are dropped.
            TextRange textRange = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
            return textRange.Text;
        }
        #endregion
        /// <summary>
        /// 画像修正
        /// </summary>
        /// <param name="replacementImage"></param>
        /// <param name="upperLimit"></param>
        private static void DownSizedImage(Image replacementImage, Size upperLimit)
        {
            // Precondition: the source must be a BitmapSource, or this cast throws.
            BitmapSource bitmapSource = (BitmapSource)replacementImage.Source;
            // A missing source throws instead of skipping the image, so one empty Image aborts the
            // whole document walk.
            if (bitmapSource == null) {
                throw new OutOfMemoryException("FlowDocumentUtility.DownSizedImage()でBitmapSourceがnullでした。");
            }
            // Resizes only when either pixel dimension exceeds its limit; images within both
            // bounds keep their source.
            if (upperLimit.Width < bitmapSource.PixelWidth || upperLimit.Height < bitmapSource.PixelHeight) {
                BitmapFrame bitmapFrame = BitmapFrame.Create(bitmapSource);

                TransformedBitmap transBmp = new TransformedBitmap();
                transBmp.BeginInit();
                transBmp.Source = bitmapFrame;

                double zoomXRate, zoomYRate;
                //縦幅が横幅より短い場合(古い縦横比を保持)
                if (bitmapFrame.PixelHeight < bitmapFrame.PixelWidth) {
                    int height = bitmapFrame.PixelHeight;
                    int width = bitmapFrame.PixelWidth;
                    int newWidth = (int)upperLimit.Width;
                    // Integer division truncates, so the two rates can differ slightly. Example:
                    // 1001x333 gives 266400/1001 = 266, so rates are 0.7992 and 0.7988.
                    int newHeight = bitmapFrame.PixelHeight * newWidth / width;
                    zoomXRate = (double)newWidth / (double)width;
                    zoomYRate = (double)newHeight / (double)height;
                }
                //横幅が縦幅より短い場合(古い縦横比を保持)
                else {
                    // Taller or square images scale by height. Example: 1000x1500 with limit
                    // 800x600 gives height 600, width 1000*600/1500 = 400.
                    int height = bitmapFrame.PixelHeight;
                    int width = bitmapFrame.PixelWidth;
                    int newHeight = (int)upperLimit.Height;
                    int newWidth = bitmapFrame.PixelWidth * newHeight / height;
                    zoomXRate = (double)newWidth / (double)width;
                    zoomYRate = (double)newHeight / (double)height;
                }

                TransformGroup transGrp = new TransformGroup();
                transGrp.Children.Add(new ScaleTransform(zoomXRate, zoomYRate));
                transBmp.Transform = transGrp;
                // EndInit applies the scale, producing the resized bitmap lazily from the frame.
                transBmp.EndInit();

                // Copying into a WriteableBitmap materialises the scaled pixels. Freezing makes
                // the result immutable and usable across threads, and the export path later
                // replaces this WriteableBitmap with a file-backed BitmapImage.
                WriteableBitmap streBitmap = new WriteableBitmap(transBmp);
                streBitmap.Freeze();
                replacementImage.Source = streBitmap;
            }
        }
        #region その他

        /// <summary>
        /// リッチテキストファイルからFlowDocumentを取得する
        /// </summary>
        /// <param name="fileStream"></param>
        /// <returns></returns>
        public static FlowDocument GetFlowDocumentFromRichTextFile(System.IO.FileStream fileStream)
        {
            RichTextBox richTextBox = new RichTextBox();
            // A throwaway RichTextBox parses the RTF. Loading into its selection fills the empty
            // document from the stream's current position.
            richTextBox.Selection.Load(fileStream, System.Windows.DataFormats.Rtf);
            FlowDocument src = richTextBox.Document;
            // The returned document is still the Document of that RichTextBox instance.
            return src;
        }
        #endregion
    }
}
