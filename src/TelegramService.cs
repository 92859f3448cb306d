/*
 * Sends a text message through the Telegram Bot API. The token and chat id are read from the saved
 * settings on every call, and nothing is sent if either is blank.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace StreamRecorders2
{
    internal static class TelegramService
    {
        /// <summary>
        /// One client instance is shared by all calls.
        /// </summary>
        private static readonly HttpClient httpClient = new();

        public static async Task SendMessage(string text)
        {
            var settings = SettingsService.Load();
            if (string.IsNullOrWhiteSpace(settings.TelegramBotToken)) return;
            if (string.IsNullOrWhiteSpace(settings.TelegramChatId)) return;
            
            string url = $"https://api.telegram.org/bot{settings.TelegramBotToken}/sendMessage";
            using var content = new FormUrlEncodedContent(new Dictionary<string, string>()
            {
                { "chat_id", settings.TelegramChatId },
                { "text", text }
            });
            using var response = await httpClient.PostAsync(url, content);
            // A non-success HTTP status throws HttpRequestException to the caller.
            response.EnsureSuccessStatusCode();
        }
    }
}
