using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace HttpClientProgress;

public static class HttpClientProgressExtensions
{
    /// <summary>
    /// Streams url into destination, reporting the percent done; false on any failure.
    /// </summary>
    public static async Task<bool> DownloadDataAsync(this HttpClient client, string url, Stream destination, IProgress<float> progress)
    {
        try
        {
            using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
            if (!response.IsSuccessStatusCode) return false;
            long? length = response.Content.Headers.ContentLength;
            using var source = await response.Content.ReadAsStreamAsync();
            var buffer = new byte[81920];
            long done = 0;
            int read;
            while ((read = await source.ReadAsync(buffer)) > 0)
            {
                await destination.WriteAsync(buffer.AsMemory(0, read));
                done += read;
                if (length > 0) progress.Report(done * 100f / length.Value);
            }
            progress.Report(100);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
