using ICSharpCode.SharpZipLib.Zip;

namespace QuaviNia.XTime.Common.Helper;

/// <summary>
/// Files for downloads: writing one, fetching one from a URL, zipping a folder (SharpZipLib, MIT).
/// </summary>
public static class FileHelper
{
    private static readonly HttpClient HttpClient = new();

    public static void CreateFile(string path, byte[] contents) => File.WriteAllBytes(path, contents);

    /// <summary>Saves the file at the URL into the folder, its name the prefix and the URL's file name.</summary>
    public static void HttpDownFileV2(string url, string directory, string prefix)
    {
        var bytes = HttpClient.GetByteArrayAsync(url).GetAwaiter().GetResult();
        File.WriteAllBytes(Path.Combine(directory, prefix + Path.GetFileName(new Uri(url).LocalPath)), bytes);
    }

    /// <summary>
    /// The folder's files as a zip, encrypted with the password unless it is empty; fileName becomes the zip's name.
    /// </summary>
    public static byte[] CreateZipBytes(string directory, string name, string password, ref string fileName)
    {
        fileName = name + ".zip";
        using var output = new MemoryStream();
        using (var zip = new ZipOutputStream(output) { IsStreamOwner = false })
        {
            zip.Password = string.IsNullOrEmpty(password) ? null : password;
            foreach (var file in Directory.GetFiles(directory))
            {
                zip.PutNextEntry(new ZipEntry(Path.GetFileName(file)));
                var bytes = File.ReadAllBytes(file);
                zip.Write(bytes, 0, bytes.Length);
                zip.CloseEntry();
            }
        }

        return output.ToArray();
    }
}
