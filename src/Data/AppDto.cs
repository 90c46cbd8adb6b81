/*
 * Root settings object: an optional prize game, a loader waiting time and the tab list.
 */
using System.Collections.Generic;

namespace CALBEVEX.Mobile.Data
{
    public class AppDto
    {
        public PrizeGameDto PrizeGame { get; set; }

        public int LoaderWaitingTime { get; set; }

        public IList<TabDto> Tabs { get; set; }
    }
}
