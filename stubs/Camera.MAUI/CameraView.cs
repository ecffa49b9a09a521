// Stand-in for Camera.MAUI: CameraView, whose photo is the picture the phone stand-in supplies, and UseMauiCameraView.
namespace Camera.MAUI
{
    public enum ImageFormat
    {
        JPEG,
        PNG
    }

    public class CameraView : View
    {
        // The picture the camera sees, set by the phone stand-in; null when it shows nothing.
        public static byte[] SuppliedPicture { get; set; }

        // A stream over the supplied picture, or null when there is none.
        public Task<Stream> TakePhotoAsync(ImageFormat format = ImageFormat.JPEG)
        {
            var picture = SuppliedPicture;
            return Task.FromResult<Stream>(picture == null ? null : new MemoryStream(picture, false));
        }
    }

    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCameraView(this MauiAppBuilder builder)
        {
            return builder;
        }
    }
}
