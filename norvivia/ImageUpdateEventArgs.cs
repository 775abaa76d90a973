using System;
using System.Drawing;

namespace norvivia
{
    /// <summary>
    /// public class ImageUpdateEventArgs.
    /// </summary>
    public class ImageUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Image _image
        /// </summary>
        private Image _image;

        /// <summary>
        /// Image Image
        /// </summary>
        public Image Image
        {
            // Read-only: the image is fixed at construction, and the reference passed in is
            // returned as is.
            get { return this._image; }
        }

        /// <summary>
        /// public ImageUpdateEventArgs.
        /// </summary>
        public ImageUpdateEventArgs(Image i)
        {
            this._image = i;
        }
    }

}
