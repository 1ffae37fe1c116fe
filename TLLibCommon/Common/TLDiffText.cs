namespace ObmeLix.Common
{
    /// <summary>
    /// Stores data associated with a comparison of differences
    /// </summary>
    public class TLDiffText
    {
        /// <summary>
        /// Every constructor starts this at zero; it can be changed only through the internal
        /// Distance property.
        /// </summary>
        long distance;
        DiffStatus status;
        object vdata;
        string vtext;


        /// <summary>
        /// A new item is an unchanged entry with empty text and no data.
        /// </summary>
        public TLDiffText()
        {
            distance = 0;
            status = DiffStatus.eEqual;
            vtext = string.Empty;
            vdata = null;
        }

        /// <summary>
        /// Creates an item with the given status; a string value is stored as text, any other value as data
        /// </summary>
        /// <param name="status">The add/delete/copy status</param>
        /// <param name="value">The text or data of the item</param>
        public TLDiffText(DiffStatus status, object value)
        {
            distance = 0;
            this.status = status;
            // Only a string goes to Text; any other value, null included, goes to Data and leaves
            // Text null, unlike the parameterless constructor, which sets it empty.
            if (value is string)
                vtext = value.ToString();
            else 
                vdata = value;
        }

        /// <summary>
        /// Creates an item with the given status, text and data
        /// </summary>
        /// <param name="status">The add/delete/copy status as a number</param>
        /// <param name="text">The text of the item</param>
        /// <param name="data">The data attached to the item</param>
        public TLDiffText(long status, string text, object data)
        {
            distance = 0;
            // The cast checks no range, so a number outside DiffStatus is kept as it is.
            this.status = (DiffStatus)status;
            vtext = text;
            vdata = data;
        }

        /// <summary>
        /// The count of differences needed to match this item
        /// </summary>
        internal long Distance { get => distance; set => distance = value; }
        /// <summary>
        /// A value attached to this item
        /// </summary>
        public object Data { get => vdata; set => vdata = value; }
        /// <summary>
        /// The text item of this text
        /// </summary>
        public string Text { get => vtext; set => vtext = value; }
        /// <summary>
        /// The add/delete/copy status of this string
        /// </summary>
        public DiffStatus Status { get => status; set => status = value; }
    }
}
