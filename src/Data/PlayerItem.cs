/*
 * Now-playing item with performer, title, images, history and a timeout; ItemTitle builds a
 * display string from Performer and Title.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace CALBEVEX.Mobile.Data
{
    public class PlayerItem
    {
        string _itemTitle;

        public string Performer { get; set; }

        public string Title { get; set; }

        public string Image { get; set; }

        public string BannerImage { get; set; }

        public List<string> History { get; set; }

        public int Timeout { get; set; }


        /// <summary>
        /// The first get that yields a non-empty result caches it: Performer "A" with Title "B"
        /// gives "A - B", Title alone gives "B", and Performer alone leaves it null. Later changes
        /// to Performer or Title go unseen until ItemTitle is set to null or empty.
        /// </summary>
        public string ItemTitle
        {
            get
            {
                if (string.IsNullOrEmpty(_itemTitle))
                {
                    if (string.IsNullOrEmpty(Performer) == false && string.IsNullOrEmpty(Title) == false)
                    {
                        _itemTitle = Performer + " - " + Title;
                    }

                    else if (string.IsNullOrEmpty(Title) == false)
                    {
                        _itemTitle = Title;
                    }
                }
                return _itemTitle;
            }
            set { _itemTitle = value; }
        }

    }
}
