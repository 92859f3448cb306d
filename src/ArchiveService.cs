/*
 * Packs the previous day's recordings of each channel folder into a zip for that day inside the
 * folder, then deletes the original files. It reloads the settings on each call and returns early
 * when archiving is off or the base folder does not exist. Each file is either stored as recorded
 * or first re-encoded by AudioCompressionService into a temporary folder and stored from there.
 * The zip must be disposed, which writes it, before the source files are deleted.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace StreamRecorders2
{
    public static class ArchiveService
    {
        public static void Archive()
        {
            AppSettings settings =
                SettingsService.Load();

            if (!settings.ArchiveEnabled)
            {
                return;
            }

            string baseFolder =
                string.IsNullOrWhiteSpace(
                    settings.RecordingsPath)
                    ? "Recordings"
                    : settings.RecordingsPath;

            if (!Directory.Exists(baseFolder))
            {
                return;
            }

            // Only the day before the local date at the moment of the call is archived, so files
            // from earlier days are never picked up by a later run.
            DateTime yesterday =
                DateTime.Today.AddDays(-1);

            // The search pattern below needs an underscore right after this prefix, so only files
            // named "<date>_<anything>.<ext>" are matched.
            string datePrefix =
                yesterday.ToString("yyyy-MM-dd");

            // Every direct subfolder is treated as one channel, so files lying directly in the
            // base folder are never archived.
            foreach (string channelDirectory
                in Directory.GetDirectories(
                    baseFolder))
            {
                string[] files =
                    Directory.GetFiles(
                        channelDirectory,
                        $"{datePrefix}_*.*");

                if (files.Length == 0)
                {
                    continue;
                }

                // The zip name has no underscore after the date, so the file pattern above never
                // matches the archive itself.
                string zipPath =
                    Path.Combine(
                        channelDirectory,
                        $"{datePrefix}.zip");

                // Update makes the zip or opens the one of a partial or earlier run that day, so
                // the day's files below are in it before they are deleted.
                {
                    using ZipArchive zip =
                        ZipFile.Open(
                            zipPath,
                            ZipArchiveMode.Update);

                    if (settings.ArchiveLossless)
                    {
                        foreach (string file in files)
                        {
                            // A file a partial run already added is replaced, not doubled.
                            zip.GetEntry(Path.GetFileName(file))?.Delete();
                            zip.CreateEntryFromFile(
                                file,
                                Path.GetFileName(file));
                        }
                    }
                    else
                    {
                        if (settings.ArchiveMaximumCompression)
                        {
                            // Compressed copies keep the original file names, so they are written
                            // to a new GUID-named temp folder where they cannot overwrite the
                            // recordings.
                            string tempFolder =
                                Path.Combine(
                                    Path.GetTempPath(),
                                    Guid.NewGuid().ToString());

                            Directory.CreateDirectory(
                                tempFolder);

                            try
                            {
                                foreach (string file in files)
                                {
                                    string compressedFile =
                                        Path.Combine(
                                            tempFolder,
                                            Path.GetFileName(
                                                file));

                                    // The bool result is ignored. If ffmpeg fails, the exception
                                    // leaves Archive after the temp folder is removed and the zip
                                    // is disposed, so this channel's files are not deleted and the
                                    // remaining channels are skipped.
                                    AudioCompressionService.Compress(
                                        file,
                                        compressedFile);

                                    zip.GetEntry(Path.GetFileName(compressedFile))?.Delete();
                                    zip.CreateEntryFromFile(
                                        compressedFile,
                                        Path.GetFileName(
                                            compressedFile));
                                }
                            }
                            finally
                            {
                                // An error while removing the temp folder is swallowed, so it
                                // cannot replace an exception from the loop or stop archiving.
                                try
                                {
                                    Directory.Delete(
                                        tempFolder,
                                        true);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }

                // This runs after the using block has closed the zip. A file that cannot be
                // deleted, for example one still open, is skipped and stays in the folder.
                foreach (string file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
