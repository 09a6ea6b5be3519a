/*
 * Holds one EventMap row and yields its events as a contiguous range of Event tokens.
 */
namespace Seltavex.Metadata
{
    using System.Collections.Generic;
    public class EventMapRow
    {
        public EventMapToken RowToken { get; set; }
        public TypeDefToken Parent { get; set; }
        public EventToken EventListStart { get; set; }
        public IEnumerable<EventToken> EnumerateEvents()
        {
            var nextToken = RowToken + 1;
            var rowCount = RowToken.Skimmer.GetRowCount(TableIndex.EventMap);
            // The range ends one before the next row's start (next starts at 7, so end is 6), or
            // at the last Event row for the final map row.
            var endToken = nextToken.Value <= rowCount ? nextToken.GetRow().EventListStart - 1 : new EventToken(RowToken.Skimmer, RowToken.Skimmer.GetRowCount(TableIndex.Event));
            return EventListStart.RangeTo(endToken);
        }
    }
}
