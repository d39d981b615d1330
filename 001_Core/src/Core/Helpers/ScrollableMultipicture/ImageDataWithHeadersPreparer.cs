/*
 * Strips a leading header block from raw image data. It finds the first "\r\n\r\n" separator,
 * encoded with the configured encoding, and returns a copy of the bytes that follow it.
 */
using System;
using System.Text;

namespace Core.Helpers.ScrollableMultipicture
{
    public class ImageDataWithHeadersPreparer : IImageDataPreparer
    {
        private readonly Encoding _imageRawDataEncoding;

        public ImageDataWithHeadersPreparer(Encoding imageRawDataEncoding)
        {
            _imageRawDataEncoding = imageRawDataEncoding;
        }

        public byte[] Prepare(byte[] imageRawData)
        {
            var separatingTextBytes = _imageRawDataEncoding.GetBytes("\r\n\r\n");
            var separatingTextLength = separatingTextBytes.Length;

            var separatingIndex = 0;
            var match = false;

            for (var i = 0; i < imageRawData.Length; i++)
            {
                if (imageRawData[i] == separatingTextBytes[0])
                {
                    for (var j = 1; j < separatingTextBytes.Length; j++)
                    {
                        // The bounds check makes a partial separator at the end of the data count
                        // as no match instead of reading past the array.
                        if (i + j >= imageRawData.Length || imageRawData[i + j] != separatingTextBytes[j])
                        {
                            match = false;
                            break;
                        }
                        match = true;
                    }
                }

                if (match)
                {
                    // The image starts just after the separator; for example, a 4-byte separator
                    // found at index 10 means copying starts at index 14.
                    separatingIndex = i + separatingTextLength;
                    break;
                }
            }

            // If no separator is found, the index stays 0 and the whole input is copied unchanged.
            var imageBytes = new byte[imageRawData.Length - separatingIndex];
            Array.Copy(imageRawData, separatingIndex, imageBytes, 0, imageBytes.Length);

            return imageBytes;
        }
    }
}
