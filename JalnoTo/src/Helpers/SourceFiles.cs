using System;
using Xamarin.Forms;

namespace JalnoTo.Helpers
{
    public class SourceFiles
    {
        private const string ProfileImagesUrl = "http://www.photos.example/img/img_runn/";

        /// <summary>
        /// The picture is named after the runner id with the stored extension, e.g. 42 and "jpg"
        /// give ".../42.jpg"; with no extension the shared blank image is used.
        /// </summary>
        public ImageSource ProfileImage(int runnerId, string pictureExtension)
        {
            return ImageSource.FromUri(new Uri(ProfileImagesUrl + (string.IsNullOrEmpty(pictureExtension) ? "blank.png" : runnerId + "." + pictureExtension)));
        }
    }
}
