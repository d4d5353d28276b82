/*
 * Callback signatures for downloads: metadata completion with bytes, error text and HTTP status;
 * file progress as an integer; file completion with its local path and status.
 */
namespace NorlaLia.Core.Common
{
    public delegate void DownloadMetaDataCompleteEventHandler(object sender, byte[] data, string errorString,
        System.Net.HttpStatusCode httpStatusCode);

    public delegate void DownloadFileProgressEventHandler(object sender, int progressPercentage);

    public delegate void DownloadFileCompleteEventHandler(object sender, string localDownloadFilePath,
        System.Net.HttpStatusCode httpStatusCode);
}
