using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace ZaldeTro.Ui;

/// <summary>Decodes a game's cover file; a blank image when there is none or it cannot be read.</summary>
public sealed class CoverLoader
{
    readonly Lazy<Bitmap> _blank = new(() =>
    {
        var blank = new WriteableBitmap(new PixelSize(1, 1), new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul);
        using (var pixels = blank.Lock())
            System.Runtime.InteropServices.Marshal.WriteInt32(pixels.Address, 0);
        return blank;
    });

    public Bitmap Load(string? path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
            return _blank.Value;
        try
        {
            return new Bitmap(path);
        }
        catch (Exception)
        {
            return _blank.Value;
        }
    }
}
