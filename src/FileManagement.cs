/*
 * Reads and writes files under a UserFiles folder in the user's Documents directory, and turns
 * objects into UTF-8 JSON bytes. Writes create any missing directories and run asynchronously,
 * logging failures instead of throwing. Reads are synchronous and throw on failure.
 */
using System.IO;
using UnityEngine;

public static class FileManagement {
    public const int KB = 1024;
    /// <summary>
    /// 1024 * 1024 = 1,048,576 bytes.
    /// </summary>
    public const int MB = KB * KB;

    public static string GetUserFilesDir() {
        return Path.Join(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments, System.Environment.SpecialFolderOption.DoNotVerify),
            "Stormrunner",
            "UserFiles");
    }

    public static void WriteUserFile(string relativePath, byte[] data) {
        var fullPath = Path.Join(GetUserFilesDir(), relativePath);
        Debug.Log("Writing user file to " + fullPath);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
        // The write is not awaited, so the method returns before the bytes reach disk; an
        // immediate read may see old content.
        AsyncHelper.RunAndLogException(
            File.WriteAllBytesAsync(fullPath, data),
            $"Failed to write user file {fullPath}!");
    }

    public static byte[] ReadUserFile(string relativePath) {
        return File.ReadAllBytes(Path.Join(GetUserFilesDir(), relativePath));
    }

    public static FileSyncWriteResult WriteSyncedFileWithFallback(string relativePath, byte[] data) {
        Debug.LogError("TODO");
        return FileSyncWriteResult.Success;
    }

    public static byte[] ReadSyncedFile(string relativePath) {
        Debug.LogError("TODO");
        return null;
    }

    public static byte[] GetJsonBytes(object obj) {
        var json = JsonUtility.ToJson(obj);
        return System.Text.Encoding.UTF8.GetBytes(json);
    }
}
