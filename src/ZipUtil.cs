/*
 * Extracts a zip archive on a BackgroundWorker thread and reports through static fields.
 * ExtractFile resets error and progress, then starts the worker. The worker reads entry names as
 * UTF-8 and extracts, overwriting existing files, only the entries that IsInsideDirectory accepts.
 * Callers poll progress until it reaches 1, then check error.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using Ionic.Zip;
using UnityEngine;

public class ZipUtil
{
    public static float progress;

    /// <summary>
    /// The failure of the last extraction, set before progress is forced to 1; null when none.
    /// </summary>
    public static Exception error;

    public static void ExtractFile(string zipToUnpack, string unpackDirectory)
    {
        try
        {
            error = null;
            progress = 0f;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object o, DoWorkEventArgs e)
            {
                try
                {
                    ReadOptions option = new ReadOptions { Encoding = Encoding.GetEncoding("utf-8") };
                    using (var zip = ZipFile.Read(zipToUnpack, option))
                    {
                        int extractedfiles = 0;
                        zip.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                        foreach (var entry in zip)
                        {
                            if (IsInsideDirectory(unpackDirectory, entry.FileName))
                            {
                                entry.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                                entry.Extract(unpackDirectory);
                            }
                            else
                            {
                                Debug.Log("Skipping zip entry outside target folder: " + entry.FileName);
                            }
                            extractedfiles++;
                            // Skipped entries count as well, so with 4 entries progress goes 0.25,
                            // 0.5, 0.75, 1.
                            progress = (float)extractedfiles / zip.Count;
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Forcing progress to 1 on failure lets a caller polling for completion stop
                    // waiting; the error is logged and kept in error, not rethrown.
                    error = exception;
                    progress = 1f;
                    Debug.Log(exception);
                }
            };
            // Returns at once; the extraction runs later on a thread-pool thread.
            worker.RunWorkerAsync();
        }
        catch (Exception exception)
        {
            // Covers only failures while setting up or starting the worker.
            error = exception;
            progress = 1f;
            Debug.Log(exception);
        }
    }

    /// <summary>
    /// Both paths are resolved to absolute form, so an entry such as "../x" under root "/data/out/"
    /// becomes "/data/x" and is rejected.
    /// </summary>
    private static bool IsInsideDirectory(string baseDirectory, string entryName)
    {
        string root = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
        // Without the trailing separator, root "/data/out" would also accept "/data/outside/x".
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            root += Path.DirectorySeparatorChar;
        }
        string target = Path.GetFullPath(Path.Combine(root, entryName));
        // Ordinal comparison is case-sensitive.
        return target.StartsWith(root, StringComparison.Ordinal);
    }
}
