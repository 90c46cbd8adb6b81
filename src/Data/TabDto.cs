/*
 * One app tab: its items, icon, name, type, ad settings and button text. ToPage turns the tab into
 * the page for its type and passes the tab itself to that page, and SupportedIconOrDefault keeps
 * the icon name within a known set.
 */
using CALBEVEX.Mobile.Helpers;
using CALBEVEX.Mobile.Pages;
using System.Collections.Generic;
using System.Linq;

namespace CALBEVEX.Mobile.Data
{
    public class TabDto
    {
        public List<TabItemDto> Items { get; set; }

        public string Icon { get; set; }

        public string Name { get; set; }

        public TabType Type { get; set; }

        public string AdLink { get; set; }

        public bool HasAd { get; set; }

        public int Id { get; set; }

        public bool? IsFirstTileInteractive { get; set; }

        public string ButtonText { get; set; }

        /// <summary>
        /// Five types map to five pages; any other TabType leaves page null, so callers must handle
        /// a null result. Each call builds a new page.
        /// </summary>
        public Pages.BaseContentPage ToPage()
        {
            Pages.BaseContentPage page = null;
            switch (Type)
            {
                case TabType.Stream:
                    {
                        page = new ListViewPage(this);
                        break;
                    }
                case TabType.Info:
                    {
                        page = new NewsPage(this);
                        break;
                    }
                case TabType.Playlist:
                    {
                        page = new PlaylistPage(this);
                        break;
                    }
                case TabType.PrizeGame:
                    {
                        page = new PrizeGamePage(this);
                        break;
                    }
                case TabType.Interactive:
                    {
                        page = new InteractivePage(this);
                        break;
                    }
            }
            return page;
        }

        /// <summary>
        /// An Icon that is not in Constants.SUPPORTED_ICONS, for example a misspelt name, falls
        /// back to "streamovi"; a listed Icon is returned unchanged.
        /// </summary>
        public string SupportedIconOrDefault()
        {
            if (!Constants.SUPPORTED_ICONS.Contains(Icon))
            {
                return "streamovi";
            }

            return Icon;
        }

    }
}
