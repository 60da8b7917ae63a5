/*
 * Turns a binding value into a frozen BitmapImage. An incoming BitmapImage is passed through, and
 * a string naming an existing file is loaded from its full path. Otherwise the converter parameter
 * is loaded as an application pack resource, and when neither case applies an empty BitmapImage is
 * returned. ConvertBack throws, so the converter supports one-way bindings only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace selmeTro.Common.Wpf.Converter
{
    /// <summary>
    ///  イメージをロードするコンバータ
    /// </summary>
    public class LoadImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            BitmapImage uriSourceImage = new BitmapImage();
            // BitmapImageで指定されている場合はそのまま
            if (value is BitmapImage)
                uriSourceImage = value as BitmapImage;
            else
            {
                // A null value becomes an empty string, for which File.Exists returns false, so
                // the parameter branch is tried next.
                string uriSource = string.Empty;
                if (value != null)
                    uriSource = value.ToString();
                bool isLoad = false;
                // ファイルパスで指定されている場合
                if (System.IO.File.Exists(uriSource))
                {
                    isLoad = true;
                    // new Uri below accepts only an absolute path, so a relative file name is
                    // first resolved against the current directory.
                    uriSource = System.IO.Path.GetFullPath(uriSource);
                }
                else if (parameter != null)
                {
                    // Uri相対パスがパラメータで指定されている場合
                    isLoad = true;
                    uriSource = string.Format("pack://application:,,,{0}", parameter.ToString());
                }
                if (isLoad)
                {
                    uriSourceImage.BeginInit();
                    // OnLoad decodes the whole image at EndInit, so the file is not kept open
                    // after loading.
                    uriSourceImage.CacheOption = BitmapCacheOption.OnLoad;
                    uriSourceImage.UriSource = new Uri(uriSource);
                    uriSourceImage.EndInit();
                }
            }
            // Freeze throws when CanFreeze is false. An incoming BitmapImage is frozen in place
            // too, and a frozen image can be shared across threads.
            if (uriSourceImage.CanFreeze)
            {
                uriSourceImage.Freeze();
            }
            return uriSourceImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }

}
