/*
 * Saves the channel list to channels.json next to the executable and reads it back. Save writes
 * only the persistent fields through an anonymous projection, so controls, tokens and live status
 * never reach the file. Load rebuilds ChannelInfo objects from those fields and leaves every other
 * property at its default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace StreamRecorders2
{
    public static class ConfigService
    {
        private static readonly string FileName =
            Path.Combine(
                AppContext.BaseDirectory,
                "channels.json");

        public static void Save(
            List<ChannelInfo> channels)
        {
            // The anonymous type's property names match ChannelInfo's, which lets Load's
            // deserializer map each field back by name.
            var data =
                channels.Select(c =>
                    new
                    {
                        c.Name,
                        c.Url,
                        c.ShowMusicTitles,
                        c.Monitoring,
                        c.Recording,
                        c.Schedule
                    })
                .ToList();

            string json =
                JsonSerializer.Serialize(
                    data,
                    new JsonSerializerOptions
                    {
                        WriteIndented = true
                    });

            File.WriteAllText(
                FileName,
                json);
        }

        public static List<ChannelInfo> Load()
        {
            if (!File.Exists(FileName))
            {
                return new List<ChannelInfo>();
            }

            string json =
                File.ReadAllText(
                    FileName);

            // A file that holds the JSON literal null yields an empty list, just as a missing file
            // does above.
            return JsonSerializer.Deserialize<
                    List<ChannelInfo>>(json)
                ?? new List<ChannelInfo>();
        }
    }
}
