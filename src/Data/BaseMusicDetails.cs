/*
 * Shared base for music details: the constructor fixes Title and Description for good, while
 * StreamUrl can still be reassigned later.
 */
using System.Runtime.CompilerServices;

namespace CALBEVEX.Mobile.Data
{
    public abstract class BaseMusicDetails
    {
        protected BaseMusicDetails(string streamUrl, string title, string description)
        {
            StreamUrl = streamUrl;
            Description = description;
            Title = title;
        }

        public string StreamUrl { get; set; }

        public string Description { get; }

        public string Title { get; }
    }
}
