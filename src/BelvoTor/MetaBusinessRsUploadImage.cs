/*
 * Data shape for an image-upload result: the image URL sits in a nested data object beside status
 * fields, and server_process_time is nullable so a missing value stays distinct from zero.
 */
namespace BelvoTor
{
    public class MetaBusinessRsUploadImageData
    {
        public string url_image { get; set; }
    }

    public class MetaBusinessRsUploadImage
    {
        public MetaBusinessRsUploadImageData data { get; set; }
        public string server { get; set; }
        public double? server_process_time { get; set; }
        public string status { get; set; }
        public int success { get; set; }
    }
}
