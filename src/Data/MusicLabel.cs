/*
 * Holds a title and subtitle, either given directly or split out of one dash-separated string.
 */
using System;

namespace CALBEVEX.Mobile.Data
{
    public class MusicLabel
    {
        public MusicLabel(string title, string subtitle)
        {
            Title = title;
            Subtitle = subtitle;
        }

        public MusicLabel(string titleToParse)
        {

            // Null, empty or dashes-only input gives empty strings, never null, so bindings always
            // get a value.
            if (string.IsNullOrEmpty(titleToParse?.Trim('-')))
            {
                Title = string.Empty;
                Subtitle = string.Empty;
                return;
            }

            // Every dash separates and empty pieces are dropped, so only the first two pieces
            // count: "A - B - C" gives Title "A" and Subtitle "B". Whitespace-only input such as "
            // " passes the check above and gives an empty Title.
            var parts = titleToParse.Split("-", StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 1)
            {
                Title = parts[0].Trim();
                Subtitle = string.Empty;
            }
            else
            {
                Title = parts[0].Trim();
                Subtitle = parts[1].Trim();
            }
        }

        public string Title { get; set; }

        public string Subtitle { get; set; }
    }
}
