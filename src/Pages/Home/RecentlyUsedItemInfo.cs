/*
 * Holds one recently used entry: a key, a save value and a timestamp.
 */
using System;

namespace RMLauncher.Pages.Home
{
    public class RecentlyUsedItemInfo
    {
        // key save time

        public string Key { get; set; }
        public string Save { get; set; }
        public DateTime Time { get; set; }
    }
}
