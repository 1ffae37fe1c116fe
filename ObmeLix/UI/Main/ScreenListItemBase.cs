/*
 * Pairs a screen's display name with its view model type.
 */
using System;

namespace ObmeLix.UI.Main
{
    public class ScreenListItemBase
    {
        public string Name { get; set; }
        public Type Type { get; set; }
    }
}
